/*
 * Asset is a record that is stored in the SQLite table "Asset", serialized to JSON and observed
 * through property-change notifications. Each property setter follows the same pattern. It leaves
 * without effect when the new value equals the stored one. Otherwise it writes the backing field,
 * sets IsChanged and raises PropertyChanged. The three foreign-key id setters (BarcodeId,
 * ParentAssetId, SiteId) only raise the notification. SQLiteNetExtensions uses those ids to load
 * and save the related BarCode, parent Asset, Site, data collection sets and indicators.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Gallenex.Mobile.Core.Model;

namespace Gallenex.Mobile.Inspections.Model
{
 /// <summary>
 /// With opt-in member serialization, Json.NET writes only members marked JsonProperty. That means
 /// BarcodeId, SiteId and NumberAndTitle are left out of the JSON, while ParentAssetId is written.
 /// </summary>
 [DataContract(Namespace = "")]
 [Table("Asset")]
 [JsonObject(MemberSerialization.OptIn)]
 public sealed class Asset : Persistent, INotifyPropertyChanged
 {
  #region Editable Fields

     [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
     public string AssetLocation
  {
   get { return _assetLocation; }
   set
   {
    // The ordinal comparison is case-sensitive, so changing "pump" to "Pump" counts as a change.
    // Assigning null when the field is already null returns early.
    if (String.Equals(_assetLocation, value, StringComparison.Ordinal)) return;
    _assetLocation = value;
    IsChanged = true;
            RaisePropertyChanged("AssetLocation");
   }
  }

     [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
     public string AssetMnemonic
  {
   get { return _assetMnemonic; }
   set
   {
    if (String.Equals(_assetMnemonic, value, StringComparison.Ordinal)) return;
    _assetMnemonic = value;
    IsChanged = true;
            RaisePropertyChanged("AssetMnemonic");
   }
  }

  /// <summary>
  /// This value is derived and has no backing field. Its notification is raised by the AssetNumber
  /// and AssetTitle setters, so bindings refresh when either part changes.
  /// </summary>
  public string NumberAndTitle
  {
   // Concatenation treats null as empty. For example, number "P-101" and title "Pump" give "P-101
   // - Pump", and two nulls give " - ".
   get { return AssetNumber + " - " + AssetTitle; }
  }

     [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
     public string AssetHierarchyLocation
  {
   get { return _assetHierarchy; }
   set
   {
    if (String.Equals(_assetHierarchy, value, StringComparison.Ordinal)) return;
    _assetHierarchy = value;
    IsChanged = true;
            RaisePropertyChanged("AssetHierarchyLocation");
   }
  }

     /// <summary>
     /// The index uses NOCASE collation, so database lookups ignore case, while the setter below
     /// still treats a case-only edit as a change.
     /// </summary>
     [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
     [Indexed, Collation("NOCASE")]
     public string AssetNumber
  {
   get { return _assetNumber; }
   set
   {
    if (String.Equals(_assetNumber, value, StringComparison.Ordinal)) return;
    _assetNumber = value;
    IsChanged = true;
            // NumberAndTitle is raised as well because it reads this field.
            RaisePropertyChanged("NumberAndTitle");
            RaisePropertyChanged("AssetNumber");
   }
  }

     [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
     public string AssetTitle
  {
   get { return _assetTitle; }
   set
   {
    if (String.Equals(_assetTitle, value, StringComparison.Ordinal)) return;
    _assetTitle = value;
    IsChanged = true;
            RaisePropertyChanged("NumberAndTitle");
            RaisePropertyChanged("AssetTitle");
   }
  }

  /// <summary>
  /// A unique ID to validate the machine asset tag/number associated with the inspection AssetForm. This is the unique ID that is
  /// contained within the Barcode RawCode if we have successfully scanned one for the asset. The Barcode.BarcodeId field is linked
  /// to the Asset.BarcodeId field in the database, allowing this asset to retain diagnostic information about its most recent scan.
  /// </summary>
        [ForeignKey(typeof(BarCode))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? BarcodeId
  {
   get { return _barcodeId; }
   set
   {
    // Nullable equality treats two nulls as equal. Unlike most setters here, this one does not set
    // IsChanged.
    if (_barcodeId.Equals(value)) return;
    _barcodeId = value;
            RaisePropertyChanged("BarcodeId");
   }
  }

        /// <summary>
        /// With CascadeOperation.All, SQLiteNetExtensions' recursive WithChildren read, insert and
        /// delete calls also process the referenced BarCode, matched through BarcodeId.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [ReferencesOne(nameof(BarcodeId), CascadeOperations = CascadeOperation.All)]
        public BarCode BarCode
  {
   get { return _barCode; }
   set
   {
    // The static Equals returns early when both values are null or when the BarCode's own Equals
    // reports a match.
    if (Equals(_barCode, value)) return;
    _barCode = value;
    IsChanged = true;
            RaisePropertyChanged("BarCode");
   }
  }

  #region Hierarchy

  /// <summary>
  /// The ID of the parent asset of this asset in the asset hierarchy.
  /// </summary>
        [ForeignKey(typeof(Asset))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ParentAssetId
  {
   get { return _parentAssetId; }
   set
   {
    if (_parentAssetId.Equals(value)) return;
    _parentAssetId = value;
            RaisePropertyChanged("ParentAssetId");
   }
  }

        /// <summary>
        /// This is a self-reference through ParentAssetId. With cascading enabled, recursive
        /// operations follow the chain of parents up the hierarchy.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [ReferencesOne(nameof(ParentAssetId), CascadeOperations = CascadeOperation.All)]
        public Asset ParentAsset
  {
   get { return _parentAsset; }
   set
   {
    if (Equals(_parentAsset, value)) return;
    _parentAsset = value;
    IsChanged = true;
            RaisePropertyChanged("ParentAsset");
   }
  }
  #endregion

  #region GPS
     [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
     public double? Latitude
  {
   get { return _latitude; }
   set
   {
    // Nullable double equality treats null and null as equal, and null and 0.0 as different.
    if (_latitude.Equals(value)) return;
    _latitude = value;
    IsChanged = true;
            RaisePropertyChanged("Latitude");
   }
  }

     [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
     public double? Longitude
  {
   get { return _longitude; }
   set
   {
    if (_longitude.Equals(value)) return;
    _longitude = value;
    IsChanged = true;
            RaisePropertyChanged("Longitude");
   }
  }

  #endregion
     [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
     public bool? MarkedUnavailable
  {
   get { return _markedUnavailable; }
   set
   {
    if (_markedUnavailable.Equals(value)) return;
    _markedUnavailable = value;
    IsChanged = true;
            RaisePropertyChanged("MarkedUnavailable");
   }
  }

        /// <summary>
        /// This id pairs with the Site property below, which SQLiteNetExtensions loads and stores
        /// through it.
        /// </summary>
        [ForeignKey(typeof(Site))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? SiteId
  {
   get { return _siteId; }
   set
   {
    if (_siteId.Equals(value)) return;
    _siteId = value;
            RaisePropertyChanged("SiteId");
   }
  }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [ReferencesOne(nameof(SiteId), CascadeOperations = CascadeOperation.All)]
        public Site Site
  {
   get { return _site; }
   set
   {
    if (Equals(_site, value)) return;
    _site = value;
    IsChanged = true;
            RaisePropertyChanged("Site");
   }
  }

     [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
     public string SortField
  {
   get { return _sortField; }
   set
   {
    if (String.Equals(_sortField, value, StringComparison.Ordinal)) return;
    _sortField = value;
    IsChanged = true;
            RaisePropertyChanged("SortField");
   }
  }

     [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
     public string TagNumber
  {
   get { return _tagNumber; }
   set
   {
    if (String.Equals(_tagNumber, value, StringComparison.Ordinal)) return;
    _tagNumber = value;
    IsChanged = true;
            RaisePropertyChanged("TagNumber");
   }
  }

  #endregion

  private string _assetLocation;
  private string _assetMnemonic;
  private string _assetHierarchy;
  private string _assetNumber;
  private string _assetTitle;
  private Guid? _barcodeId;
  private BarCode _barCode;
  private Guid? _parentAssetId;
  private Asset _parentAsset;
  private double? _latitude;
  private double? _longitude;
  private bool? _markedUnavailable;
  private Guid? _siteId;
  private Site _site;
  private string _sortField;
  private string _tagNumber;

  /// <summary>
  /// DataCollectionSets for this asset. This is a "one-to-many relationship" where this class is the PRINCIPAL AND 
  /// DataCollectionSet is the DEPENDENT object. This is an optional relationship.
  /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [OneToMany(nameof(DataCollectionSet.AssignedAssetId))]
        public List<DataCollectionSet> DataCollectionSets
  {
   get { return _dataCollectionSets; }
   set
   {
    // For lists, Equals compares references. Reassigning the same list instance returns early, and
    // adding to or removing from the list never passes through this setter, so neither sets
    // IsChanged.
    if (Equals(_dataCollectionSets, value)) return;
    _dataCollectionSets = value;
    IsChanged = true;
            RaisePropertyChanged("DataCollectionSets");
   }
  }

        /// <summary>
        /// The list starts empty, so callers can add items without a null check. Because null JSON
        /// values are ignored on deserialization, a null in the incoming JSON leaves this empty
        /// list in place.
        /// </summary>
        private List<DataCollectionSet> _dataCollectionSets = new List<DataCollectionSet>();

  /// <summary>
  /// Indicators associated with this Asset. This is a "one-to-many relationship" where this class is the PRINCIPAL AND 
  /// Indicator is the DEPENDENT object. This is an optional relationship.
  /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [OneToMany(nameof(Indicator.ParentAssetId))]
        public List<Indicator> Indicators
  {
   // Indicator.ParentAssetId holds this asset's id on each child, and SQLiteNetExtensions uses it
   // to fill this list when reading with children.
   get { return _indicators; }
   set
   {
    if (Equals(_indicators, value)) return;
    _indicators = value;
    IsChanged = true;
            RaisePropertyChanged("Indicators");
   }
  }

  /// <summary>
  /// The child Indicators for this asset
  /// </summary>
        private List<Indicator> _indicators = new List<Indicator>();
 }
}
