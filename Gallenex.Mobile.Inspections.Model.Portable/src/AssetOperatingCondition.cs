using System;
using System.ComponentModel;
using System.Linq;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Model
{
    /// <summary>
    /// No JsonObject opt-in here, so Newtonsoft's default applies: public properties are serialized
    /// unless excluded.
    /// </summary>
    [Table( "AssetOperatingCondition" )]
    public sealed class AssetOperatingCondition : Persistent, INotifyPropertyChanged
    {
        private string mOperatingConditionName;
        private Guid? mSettingsId;
        private Settings mSettings;

        /// <summary>
        /// Ignored in JSON when null. This is also the text ToString shows.
        /// </summary>
        [JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
        public string OperatingConditionName
        {
            get { return mOperatingConditionName; }
            set
            {
                if( string.Equals( mOperatingConditionName, value, StringComparison.Ordinal ) )
                {
                    return;
                }
                mOperatingConditionName = value;
                IsChanged = true;
                RaisePropertyChanged( "OperatingConditionName" );
            }
        }

        #region Settings
        /// <summary>
        /// Key behind Settings. Changing it alone does not set IsChanged.
        /// </summary>
        [ForeignKey( typeof( Settings ) )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public Guid? SettingsId
        {
            get { return mSettingsId; }
            set
            {   //in nearly all cases, this field should never be changed once it's been set.  The setter is required for SQLite and it's here for significant SERIALIZATION reasons.
                if( mSettingsId == value )
                {
                    return;
                }
                mSettingsId = value;
                RaisePropertyChanged( "SettingsId" );
            }
        }

        /// <summary>
        /// No cascade options, so the settings record is read and written on its own, never through
        /// this condition.
        /// </summary>
        [ReferencesOne( "SettingsId", null )]
        public Settings Settings
        {
            get
            {   //setting in the DB, getting on the WebAPI side 
                return mSettings;
            }
            set
            {   //parent should always be defined on the client first, so no odd FK or cascade issues; so it's done from here.  
                if( Equals( mSettings, value ) )
                {
                    return;
                }
                mSettings = value;
                IsChanged = true;
                RaisePropertyChanged( "Settings" );
            }
        }
        #endregion Settings

        /// <summary>
        /// Returns null when no name is set, so callers that display it must handle null.
        /// </summary>
        public override string ToString()
        {
            return OperatingConditionName;
        }
    }
}
