using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Model
{
	/// <summary>
	/// Used to track sample bottles that are used to sample <cref ="Fluid"></cref>s.  These usually carry a barcode.
	/// </summary>
	[Table("FluidSampleInfo")]
	[DataContract(Namespace = "", Name = "DotNetFluidSampleInfo" )]   //this line is MANDATORY else it does not send the IsDeleted property for each object in the array received from the server
	[JsonObject( MemberSerialization.OptIn )]
	public sealed class FluidSampleInfo: Persistent, INotifyPropertyChanged
	{
		/// <summary>
		/// The barcodes here are kept as plain strings, not as links to BarCode rows.
		/// </summary>
		private string mAssetBarCode;
		private string mBottleBarCode;
		private Guid? mIndicatorReadingId;
		private IndicatorReadingRef mIndicatorReading;//IR always exists if FSI exists
		private string mSyringeBarCode;
		private bool? mSampleLabelsAreGenerated;

		/// <summary>
		/// EmitDefaultValue false and NullValueHandling.Ignore together leave a null value out of
		/// both DataContract and JSON output.
		/// </summary>
		[DataMember( EmitDefaultValue = false )]
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public string AssetBarCode
		{
			get { return mAssetBarCode; }
			set
			{
				if( string.Equals( mAssetBarCode, value, StringComparison.Ordinal ) )
				{
					return;
				}
				mAssetBarCode = value;
				IsChanged = true;
				RaisePropertyChanged( "AssetBarCode" );
			}
		}

		[DataMember( EmitDefaultValue = false )]
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public string BottleBarCode
		{
			get { return mBottleBarCode; }
			set
			{
				if( string.Equals( mBottleBarCode, value, StringComparison.Ordinal ) )
				{
					return;
				}
				mBottleBarCode = value;
				IsChanged = true;
				RaisePropertyChanged( "BottleBarCode" );
			}
		}

		#region  IndicatorReadingId
		/// <summary>
		/// Key behind IndicatorReading. Changing it does not mark the record as changed.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		[ForeignKey( typeof( IndicatorReading ) )]
		public Guid? IndicatorReadingId
		{
			get { return mIndicatorReadingId; }
			set
			{   //in nearly all cases, this field should never be changed once it's been set.  The setter is required for SQLite and it's here for significant SERIALIZATION REASONS.
				if( mIndicatorReadingId == value )
				{
					return;
				}
				mIndicatorReadingId = value;
				RaisePropertyChanged( "IndicatorReadingId" );
			}
		}

		/// <summary>
		/// Read cascade only: the indicator reading loads with this record, but saving or deleting
		/// this record leaves the reading untouched.
		/// </summary>
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		[ReferencesOne( "IndicatorReadingId", null, CascadeOperations = CascadeOperation.CascadeRead )]
		public IndicatorReadingRef IndicatorReading
		{   //parent should always be defined on the client first, so no odd FK or cascade issues
			get { return mIndicatorReading; }
			set
			{
				if( Equals( mIndicatorReading, value ) )
				{
					return;
				}
				mIndicatorReading = value;
				IsChanged = true;
				RaisePropertyChanged( "IndicatorReading" );
			}
		}
		#endregion  IndicatorReadingId

		[DataMember( EmitDefaultValue = false )]
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public string SyringeBarCode
		{
			get { return mSyringeBarCode; }
			set
			{
				if( string.Equals( mSyringeBarCode, value, StringComparison.Ordinal ) )
				{
					return;
				}
				mSyringeBarCode = value;
				IsChanged = true;
				RaisePropertyChanged( "SyringeBarCode" );
			}
		}

		/// <summary>
		/// Null is left out of the output, so a receiver cannot tell whether the value was never
		/// set or was cleared.
		/// </summary>
		[DataMember( EmitDefaultValue = false )]
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public bool? SampleLabelsAreGenerated
		{
			get { return mSampleLabelsAreGenerated; }
			set
			{
				if( mSampleLabelsAreGenerated == value )
				{
					return;
				}
				mSampleLabelsAreGenerated = value;
				IsChanged = true;
				RaisePropertyChanged( "SampleLabelsAreGenerated" );
			}
		}
	}
}
