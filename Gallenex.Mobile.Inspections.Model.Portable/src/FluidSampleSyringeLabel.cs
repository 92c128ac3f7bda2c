using System.ComponentModel;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace Gallenex.Mobile.Inspections.Model
{
	/// <summary>
	/// Used to track sample bottles that are used to sample fluids.  These usually carry a barcode.
	/// </summary>
	[Table("FluidSampleSyringeLabel")]
	[JsonObject( MemberSerialization.OptIn )]
	public sealed class FluidSampleSyringeLabel: FluidLabelBase, INotifyPropertyChanged
	{
		/// <summary>
		/// Same shape as FluidSampleBottleLabel but stored in its own FluidSampleSyringeLabel
		/// table.
		/// </summary>
		private Guid? mSettingsId;
		private Settings mSettings;

		#region SettingsId
		/// <summary>
		/// Key behind Settings. Changing it alone does not set IsChanged.
		/// </summary>
		[ForeignKey( typeof( Settings ) )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public Guid? SettingsId
		{
			get { return mSettingsId; }
			set
			{   //in nearly all cases, this field should never be changed once it's been set.  The setter is required for SQLite and it's here for significant SERIALIZATION REASONS.
				if( mSettingsId == value )
				{
					return;
				}
				mSettingsId = value;
				RaisePropertyChanged( "SettingsId" );
			}
		}

		/// <summary>
		/// No cascade, so the settings row must already exist before the label is saved with
		/// relationships.
		/// </summary>
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		[ReferencesOne( "SettingsId", null )]
		public Settings Settings
		{   //parent should always be defined on the client first, so no odd FK or cascade issues
			get { return mSettings; }
			set
			{
				if( Equals( mSettings, value ) )
				{
					return;
				}
				mSettings = value;
				IsChanged = true;
				RaisePropertyChanged( "Settings" );
			}
		}
		#endregion  SettingsId
	}
}
