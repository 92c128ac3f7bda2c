/*
 * Holds a fluid label's text, a nullable used flag and a link to its barcode, as an unsealed base
 * persisted to the FluidLabelBase table that the bottle and syringe label classes extend. Setters
 * skip equal values; otherwise they store the value and raise PropertyChanged, and every setter
 * except BarcodeId's also sets IsChanged. Under opt-in JSON, null values are left out and
 * BarcodeId is never written.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Model
{
    [Table( "FluidLabelBase" )]
    [JsonObject( MemberSerialization.OptIn )]
    public class FluidLabelBase : Persistent, INotifyPropertyChanged
    {
        private string mLabel;
        private bool? mUsed;
        private Guid? mBarCodeId;
        private BarCode mBarCode;
        #region Barcode

        [JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
        public string Label
        {
            get { return mLabel; }
            set
            {
                // The comparison is ordinal, so values differing only in case still count as a
                // change.
                if( string.Equals( mLabel, value, StringComparison.Ordinal ) )
                {
                    return;
                }
                mLabel = value;
                IsChanged = true;
                RaisePropertyChanged( "Label" );
            }
        }

        [DataMember( EmitDefaultValue = false )]
        [JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
        public bool? Used
        {
            get { return mUsed; }
            set
            {
                // Null, true and false are three distinct states, so going from false to null is a
                // change.
                if( mUsed == value )
                {
                    return;
                }
                mUsed = value;
                IsChanged = true;
                RaisePropertyChanged( "Used" );
            }
        }

        [ForeignKey( typeof( BarCode ) )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public Guid? BarcodeId
        {
            get { return mBarCodeId; }
            set
            {   //in nearly all cases, this field should never be changed once it's been set.  The setter is required for SQLite and it's here for significant SERIALIZATION REASONS.
                if( mBarCodeId == value )
                {
                    return;
                }
                mBarCodeId = value;
                RaisePropertyChanged( "BarcodeId" );
            }
        }

        /// <summary>
        /// The string names the BarcodeId property, so renaming that property breaks the link.
        /// Loading, inserting or deleting the label with relationships does the same to its
        /// BarCode, which itself cascades back to its label.
        /// </summary>
        [JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
        [ReferencesOne( "BarcodeId", null, CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete )]
        public BarCode BarCode
        {   //parent should always be defined on the client first, so no odd FK or cascade issues
            get { return mBarCode; }
            set
            {
                if( Equals( mBarCode, value ) )
                {
                    return;
                }
                mBarCode = value;
                IsChanged = true;
                RaisePropertyChanged( "BarCode" );
            }
        } 
        #endregion Barcode
    }
}
