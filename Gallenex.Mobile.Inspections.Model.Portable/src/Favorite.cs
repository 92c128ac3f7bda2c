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
	/// Stored in the Favorite table. A favourite points at a data collection set, a mobile PC, or
	/// both; either key may be null.
	/// </summary>
	[Table("Favorite")]
	[DataContract( Namespace = "" )]   //this line is MANDATORY else it does not send the IsDeleted property for each object in the array received from the server
	[JsonObject( MemberSerialization.OptIn )]
	public sealed class Favorite: Persistent, INotifyPropertyChanged
	{
		private Guid? mDataCollectionSetFavoritedId;
		private DataCollectionSet mDataCollectionSetFavorited;
		private Guid? mMobilePCFavoritedId;
		private MobilePC mMobilePCFavorited;

		#region DataCollectionSetFavoritedId
		/// <summary>
		/// Key behind DataCollectionSetFavorited. Its setter raises PropertyChanged but leaves
		/// IsChanged alone, unlike the navigation setters.
		/// </summary>
		[ForeignKey( typeof( DataCollectionSet ) )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public Guid? DataCollectionSetFavoritedId
		{
			get { return mDataCollectionSetFavoritedId; }
			set
			{   //in nearly all cases, this field should never be changed once it's been set.  The setter is required for SQLite and it's here for significant SERIALIZATION REASONS.
				if( mDataCollectionSetFavoritedId == value )
				{
					return;
				}
				mDataCollectionSetFavoritedId = value;
				RaisePropertyChanged( "DataCollectionSetFavoritedId" );
			}
		}

		/// <summary>
		/// Cascade read and insert: loading or inserting the favourite with relationships does the
		/// same to the favourited set; deleting it leaves the set, which the favourite only points at.
		/// </summary>
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		[ReferencesOne( "DataCollectionSetFavoritedId", null, CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert )]
		public DataCollectionSet DataCollectionSetFavorited
		{
			get { return mDataCollectionSetFavorited; }
			set
			{
				if( Equals( mDataCollectionSetFavorited, value ) )
				{
					return;
				}
				mDataCollectionSetFavorited = value;
				IsChanged = true;
				RaisePropertyChanged( "DataCollectionSetFavorited" );
			}
		}
		#endregion  DataCollectionSetFavoritedId

		#region  MobilePCFavoritedId
		/// <summary>
		/// Key behind MobilePCFavorited. Like the other key, changing it does not mark the record
		/// as changed.
		/// </summary>
		[ForeignKey( typeof( MobilePC ) )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public Guid? MobilePCFavoritedId
		{
			get { return mMobilePCFavoritedId; }
			set
			{   //in nearly all cases, this field should never be changed once it's been set.  The setter is required for SQLite and it's here for significant SERIALIZATION REASONS.
				if( mMobilePCFavoritedId == value )
				{
					return;
				}
				mMobilePCFavoritedId = value;
				RaisePropertyChanged( "MobilePCFavoritedId" );
			}
		}

		/// <summary>
		/// Same cascades as DataCollectionSetFavorited, so deleting a favourite with relationships
		/// leaves the referenced MobilePC row.
		/// </summary>
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		[ReferencesOne( "MobilePCFavoritedId", null, CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert )]
		public MobilePC MobilePCFavorited
		{
			get { return mMobilePCFavorited; }
			set
			{
				if( Equals( mMobilePCFavorited, value ) )
				{
					return;
				}
				mMobilePCFavorited = value;
				IsChanged = true;
				RaisePropertyChanged( "MobilePCFavorited" );
			}
		}
		#endregion  MobilePCFavoritedId
	}
}
