using System;
using System.ComponentModel;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Model
{
	/// <summary>
	/// Barcode stores the various types of barcodes that can tag an asset, label or data.
	/// </summary>
	[Table( "BarCode" )]
	[JsonObject( MemberSerialization.OptIn )]
	public sealed class BarCode: Persistent, INotifyPropertyChanged
	{
		/// <summary>
		/// A barcode may be tied to an asset, an indicator or a fluid label through three
		/// independent nullable keys.
		/// </summary>
		private Guid? mAssetId;
		private Asset mAsset;
		private string mBarCodeString;
		private Guid? mIndicatorId;
		private Indicator mIndicator;
		private Guid? mFluidLabelId;
		private FluidLabelBase mFluidLabel;

		#region  AssetId
		/// <summary>
		/// Key behind Asset. Setting it raises PropertyChanged without setting IsChanged.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		[ForeignKey( typeof( Asset ) )]
		public Guid? AssetId
		{
			get { return mAssetId; }
			set
			{   //in nearly all cases, this field should never be changed once it's been set.  The setter is required for SQLite and it's here for significant SERIALIZATION REASONS.
				if( mAssetId == value )
				{
					return;
				}
				mAssetId = value;
				RaisePropertyChanged( "AssetId" );
			}
		}

		/// <summary>
		/// No cascade: deleting a barcode never deletes the asset, unlike the indicator and fluid
		/// label links below.
		/// </summary>
		[ReferencesOne( "AssetId", null )]
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public Asset Asset
		{   //parent should always be defined on the client first, so no odd FK or cascade issues
			get { return mAsset; }
			set
			{
				if( Equals( mAsset, value ) )
				{
					return;
				}
				mAsset = value;
				IsChanged = true;
				RaisePropertyChanged( "Asset" );
			}
		}
		#endregion  AssetId

		/// <summary>
		/// Indexed for lookups by scanned value. Nothing here makes it unique, so duplicates can be
		/// stored and compare ordinally.
		/// </summary>
		[Indexed]
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public string BarCodeString
		{
			get { return mBarCodeString; }
			set
			{
				if( string.Equals( mBarCodeString, value, StringComparison.Ordinal ) )
				{
					return;
				}
				mBarCodeString = value;
				IsChanged = true;
				RaisePropertyChanged( "BarCodeString" );
			}
		}

		#region  IndicatorId
		/// <summary>
		/// Key behind Indicator. Changing it alone does not mark the barcode as changed.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		[ForeignKey( typeof( Indicator ) )]
		public Guid? IndicatorId
		{
			get { return mIndicatorId; }
			set
			{   //in nearly all cases, this field should never be changed once it's been set.  The setter is required for SQLite and it's here for significant SERIALIZATION REASONS.
				if( mIndicatorId == value )
				{
					return;
				}
				mIndicatorId = value;
				RaisePropertyChanged( "IndicatorId" );
			}
		}

		/// <summary>
		/// Full cascade: deleting the barcode with relationships also deletes the indicator.
		/// </summary>
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		[ReferencesOne( "IndicatorId", null, CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete )]
		public Indicator Indicator
		{   //parent should always be defined on the client first, so no odd FK or cascade issues
			get { return mIndicator; }
			set
			{
				if( Equals( mIndicator, value ) )
				{
					return;
				}
				mIndicator = value;
				IsChanged = true;
				RaisePropertyChanged( "Indicator" );
			}
		}
		#endregion  IndicatorId


		#region  FluidLabelId
		/// <summary>
		/// Key behind FluidLabel. It points at the FluidLabelBase table.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		[ForeignKey( typeof( FluidLabelBase ) )]
		public Guid? FluidLabelId
		{
			get { return mFluidLabelId; }
			set
			{   //in nearly all cases, this field should never be changed once it's been set.  The setter is required for SQLite and it's here for significant SERIALIZATION REASONS.
				if( mFluidLabelId == value )
				{
					return;
				}
				mFluidLabelId = value;
				RaisePropertyChanged( "FluidLabelId" );
			}
		}

		/// <summary>
		/// Full cascade in this direction too, and FluidLabelBase cascades back to BarCode, so a
		/// recursive delete from either side removes both rows.
		/// </summary>
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		[ReferencesOne( "FluidLabelId", null, CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete )]
		public FluidLabelBase FluidLabel
		{   //parent should always be defined on the client first, so no odd FK or cascade issues
			get { return mFluidLabel; }
			set
			{
				if( Equals( mFluidLabel, value ) )
				{
					return;
				}
				mFluidLabel = value;
				IsChanged = true;
				RaisePropertyChanged( "FluidLabel" );
			}
		}
		#endregion  FluidLabelId
	}
}
