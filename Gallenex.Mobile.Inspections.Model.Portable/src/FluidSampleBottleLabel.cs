using System;
using System.ComponentModel;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Model
{
	/// <summary>
	/// Used to track sample bottles that are used to sample fluids.  These usually carry a barcode.
	/// </summary>
	[Table("FluidSampleBottleLabel")]
	[JsonObject( MemberSerialization.OptIn )]
	public sealed class FluidSampleBottleLabel: FluidLabelBase, INotifyPropertyChanged
	{
		/// <summary>
		/// Label, Used and the barcode link come from FluidLabelBase. This class adds only the
		/// settings link.
		/// </summary>
		private Guid? mSettingsId;
		private Settings mSettings;

		#region SettingsId
		/// <summary>
		/// Key behind Settings. Setting it raises PropertyChanged but does not set IsChanged.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		[ForeignKey( typeof( Settings ) )]
		public Guid? SettingsId
		{
			get { return mSettingsId; }
			set
			{   //in nearly all cases, this field should never be changed once it's been set.  The setter is required for SQLite and it's here for SQLite RELATIONSHIP reasons.
				if( mSettingsId == value )
				{
					return;
				}
				mSettingsId = value;
				RaisePropertyChanged( "SettingsId" );
			}
		}

		/// <summary>
		/// No cascade options, so the settings row must already be stored; saving the label never
		/// writes or deletes it.
		/// </summary>
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		[ReferencesOne( "SettingsId", null )]
		public Settings Settings
		{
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
