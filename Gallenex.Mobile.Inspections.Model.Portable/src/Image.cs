/*
 * Defines the inspection photo record, which holds the image bytes, a thumbnail, descriptive
 * metadata and optional links to an asset, site, check sheet, indicator, measurement point, their
 * readings and a work request. One set of attributes serves three channels: SQLite table mapping
 * with foreign-key columns, data-contract serialization and opt-in Json.NET serialization. Some
 * members carry different names per channel; the asset link, for example, is "Asset" in the data
 * contract and "ForAsset" in JSON. Most setters follow one pattern: compare with the stored value,
 * return early when equal, store it, mark the record changed, then raise change notifications.
 * PhotoName and DateTakenUtc keep no state of their own; they are computed from FileName and
 * DateTaken, whose setters also notify for them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Resources;
using System.Runtime.Serialization;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Model.Attributes;
using FreshMvvm;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Model
{
    /// <summary>
    /// The record is stored in the "Image" table but exchanged as "RemoteInspectionPhoto" in data
    /// contracts. With MemberSerialization.OptIn, Json.NET writes only members that carry
    /// JsonProperty, or DataMember because the class also has a DataContract.
    /// </summary>
    [Table(@"Image")]
    [DataContract(Namespace = @"", Name = @"RemoteInspectionPhoto")]
    [JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    [CreatesUploadTransaction(ClassName = @"InspectionPhoto")]
    public class Image : Persistent, INotifyPropertyChanged
    {
        /// <summary>
        /// Each EnumMember value is the text a data-contract serializer writes for the rating, the
        /// digit matching the numeric value, so FourStars goes out as "4".
        /// </summary>
        public enum StarRating
        {
            [EnumMember(Value = "0")] NoRating = 0,
            [EnumMember(Value = "1")] OneStar = 1,
            [EnumMember(Value = "2")] TwoStars = 2,
            [EnumMember(Value = "3")] ThreeStars = 3,
            [EnumMember(Value = "4")] FourStars = 4,
            [EnumMember(Value = "5")] FiveStars = 5
        }

        /// <summary>
        /// Backing fields for the properties below. Only the setters write them, so any write that
        /// bypasses a setter raises no notification and leaves IsChanged alone.
        /// </summary>
        private bool isDeleted;
        private string photoPrefix;
        private Guid? forAssetId;
        private Asset forAsset;
        private Guid? forChecksheetId;
        private CheckSheetRef forChecksheet;
        private Guid? forIndicatorId;
        private IndicatorRef forIndicator;
        private Guid? forIndicatorReadingId;
        private IndicatorReadingRef forIndicatorReading;
        private Guid? forMeasurementPointId;
        private MeasurementPointRef forMeasurementPoint;
        private Guid? forMeasurementPointReadingId;
        private MeasurementPointReadingRef forMeasurementPointReading;
        private string fileName;
        private byte[] photo;
        private Guid? forSiteId;
        private Site forSite;
        private byte[] thumbnail;
        private string caption;
        private string comments;
        private string createdBy;
        private DateTime? createdOn;
        private int? height;
        private int? width;
        private StarRating rating;
        private int? size;
        private string subject;
        private DateTime? dateTaken;
        private Guid? forWorkRequestId;
        private WorkRequest forWorkRequest;

        /// <summary>
        /// IsDeleted has no JsonProperty or DataMember, so neither serializer emits it. Setting the
        /// current value again returns early without marking the record changed.
        /// </summary>
        public bool IsDeleted
        {
            get { return isDeleted; }
            set
            {
                if (isDeleted == value) return;

                isDeleted = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(IsDeleted));
            }
        }

        /// <summary>
        /// PhotoPrefix is written to JSON only when it is not null, and it has no DataMember, so
        /// the data contract never carries it.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PhotoPrefix
        {
            get { return photoPrefix; }
            set
            {
                // The ordinal comparison is case-sensitive, so changing "IMG" to "img" counts as a
                // change and sets IsChanged.
                if (string.Equals(photoPrefix, value, StringComparison.Ordinal)) return;

                photoPrefix = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(PhotoPrefix));
            }
        }

        /// <summary>
        /// Foreign-key column for ForAsset, hidden from IntelliSense. Like every other ...Id setter
        /// here, it raises a notification but never sets IsChanged. The ForAsset setter does not
        /// write it, so the key and the object are assigned separately.
        /// </summary>
        [ForeignKey(typeof(Asset))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? ForAssetId
        {
            get { return forAssetId; }
            set
            {
                if (Equals(forAssetId, value)) return;

                forAssetId = value;
                RaisePropertyChanged(nameof(ForAssetId));
            }
        }

        /// <summary>
        /// Named "Asset" in the data contract and "ForAsset" in JSON. This is the only link for
        /// which Json.NET is told to keep serializing when it meets an object already being
        /// written.
        /// </summary>
        [DataMember(Name = @"Asset", EmitDefaultValue = false)]
        [ReferencesOne(@"ForAssetId")]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Serialize, PropertyName = @"ForAsset")]
        public virtual Asset ForAsset
        {
            get { return forAsset; }
            set
            {
                // Equals defers to the referenced type's own equality, so assigning an equal
                // object returns early and IsChanged keeps its value.
                if (Equals(forAsset, value)) return;

                forAsset = value;
                IsChanged = true;
                RaisePropertyChanged(@"ForAsset");
            }
        }

        [ForeignKey(typeof(CheckSheet))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? ForChecksheetId
        {
            get { return forChecksheetId; }
            set
            {
                if (Equals(forChecksheetId, value)) return;

                forChecksheetId = value;
                RaisePropertyChanged(nameof(ForChecksheetId));
            }
        }

        /// <summary>
        /// The data contract uses "Checksheet" and JSON uses "ForChecksheet". A null link is left
        /// out of both.
        /// </summary>
        [DataMember(Name = @"Checksheet", EmitDefaultValue = false)]
        [ReferencesOne(@"ForChecksheetId")]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = @"ForChecksheet")]
        public virtual CheckSheetRef ForChecksheet
        {
            get { return forChecksheet; }
            set
            {
                if (Equals(forChecksheet, value)) return;

                forChecksheet = value;
                IsChanged = true;
                RaisePropertyChanged(@"ForChecksheet");
            }
        }

        [ForeignKey(typeof(Indicator))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? ForIndicatorId
        {
            get { return forIndicatorId; }
            set
            {
                if (Equals(forIndicatorId, value)) return;

                forIndicatorId = value;
                RaisePropertyChanged(nameof(ForIndicatorId));
            }
        }

        /// <summary>
        /// Same link pattern: the data contract uses "Indicator" and JSON uses "ForIndicator". The
        /// key in ForIndicatorId is set separately.
        /// </summary>
        [DataMember(Name = @"Indicator", EmitDefaultValue = false)]
        [ReferencesOne(@"ForIndicatorId")]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = @"ForIndicator")]
        public virtual IndicatorRef ForIndicator
        {
            get { return forIndicator; }
            set
            {
                if (Equals(forIndicator, value)) return;

                forIndicator = value;
                IsChanged = true;
                RaisePropertyChanged(@"ForIndicator");
            }
        }

        [ForeignKey(typeof(IndicatorReading))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? ForIndicatorReadingId
        {
            get { return forIndicatorReadingId; }
            set
            {
                if (Equals(forIndicatorReadingId, value)) return;

                forIndicatorReadingId = value;
                RaisePropertyChanged(nameof(ForIndicatorReadingId));
            }
        }

        /// <summary>
        /// A photo can point at an indicator reading as well as at the indicator itself. Each link
        /// has its own key and is set on its own.
        /// </summary>
        [DataMember(Name = @"IndicatorReading", EmitDefaultValue = false)]
        [ReferencesOne(@"ForIndicatorReadingId")]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = @"ForIndicatorReading")]
        public virtual IndicatorReadingRef ForIndicatorReading
        {
            get { return forIndicatorReading; }
            set
            {
                if (Equals(forIndicatorReading, value)) return;

                forIndicatorReading = value;
                IsChanged = true;
                RaisePropertyChanged(@"ForIndicatorReading");
            }
        }


        [ForeignKey(typeof (MeasurementPoint))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? ForMeasurementPointId
        {
            get { return forMeasurementPointId; }
            set
            {
                if (Equals(forMeasurementPointId, value)) return;

                forMeasurementPointId = value;
                RaisePropertyChanged(nameof (ForMeasurementPointId));
            }
        }

        /// <summary>
        /// The data contract uses "MeasurementPoint" and JSON uses "ForMeasurementPoint". Assigning
        /// the object marks the record changed; its key does not.
        /// </summary>
        [DataMember(Name = @"MeasurementPoint", EmitDefaultValue = false)]
        [ReferencesOne(@"ForMeasurementPointId")]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = @"ForMeasurementPoint")]
        public virtual MeasurementPointRef ForMeasurementPoint
        {
            get { return forMeasurementPoint; }
            set
            {
                if (Equals(forMeasurementPoint, value)) return;

                forMeasurementPoint = value;
                IsChanged = true;
                RaisePropertyChanged(@"ForMeasurementPoint");
            }
        }

        [ForeignKey(typeof (MeasurementPointReading))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? ForMeasurementPointReadingId
        {
            get { return forMeasurementPointReadingId; }
            set
            {
                if (Equals(forMeasurementPointReadingId, value)) return;

                forMeasurementPointReadingId = value;
                RaisePropertyChanged(nameof (ForMeasurementPointReadingId));
            }
        }

        /// <summary>
        /// The data contract uses "MeasurementPointReading" and JSON uses
        /// "ForMeasurementPointReading". The key ForMeasurementPointReadingId is kept separately.
        /// </summary>
        [DataMember(Name = @"MeasurementPointReading", EmitDefaultValue = false)]
        [ReferencesOne(@"ForMeasurementPointReadingId")]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = @"ForMeasurementPointReading")]
        public virtual MeasurementPointReadingRef ForMeasurementPointReading
        {
            get { return forMeasurementPointReading; }
            set
            {
                if (Equals(forMeasurementPointReading, value)) return;

                forMeasurementPointReading = value;
                IsChanged = true;
                RaisePropertyChanged(@"ForMeasurementPointReading");
            }
        }

        /// <summary>
        /// FileName is left out of both serializers when it is null. PhotoName is derived from it.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public virtual string FileName
        {
            get { return fileName; }
            set
            {
                if (string.Equals(fileName, value, StringComparison.Ordinal)) return;

                fileName = value;
                IsChanged = true;
                // PhotoName is raised first because it stores nothing and is recomputed from
                // FileName on every read.
                RaisePropertyChanged(@"PhotoName");
                RaisePropertyChanged(@"FileName");
            }
        }

        /// <summary>
        /// A null Photo is left out of both serializers.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public virtual byte[] Photo
        {
            get { return photo; }
            set
            {
                // object.Equals compares arrays by reference, so assigning a new array with
                // identical bytes still counts as a change and raises Photo.
                if (Equals(photo, value)) return;

                photo = value;
                IsChanged = true;
                RaisePropertyChanged(@"Photo");
            }
        }

        /// <summary>
        /// Foreign-key column for ForSite. It notifies only, with no IsChanged, matching the other
        /// key properties.
        /// </summary>
        [ForeignKey(typeof(Site))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? ForSiteId
        {
            get { return forSiteId; }
            set
            {
                if (Equals(forSiteId, value)) return;

                forSiteId = value;
                RaisePropertyChanged(nameof(ForSiteId));
            }
        }

        /// <summary>
        /// The data contract uses "Site" and JSON uses "ForSite".
        /// </summary>
        [DataMember(Name = @"Site", EmitDefaultValue = false)]
        [ReferencesOne(@"ForSiteId")]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = @"ForSite")]
        public virtual Site ForSite
        {
            get { return forSite; }
            set
            {
                if (Equals(forSite, value)) return;

                forSite = value;
                IsChanged = true;
                RaisePropertyChanged(@"ForSite");
            }
        }

        [DataMember(EmitDefaultValue = false)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public virtual byte[] Thumbnail
        {
            get { return thumbnail; }
            set
            {
                // As with Photo, only the same array instance returns early; a copy with the same
                // bytes marks the record changed.
                if (Equals(thumbnail, value)) return;

                thumbnail = value;
                IsChanged = true;
                RaisePropertyChanged(@"Thumbnail");
            }
        }

        /// <summary>
        /// Caption has DataMember but no JsonProperty. Json.NET still picks it up through the
        /// DataContract opt-in, and data-contract output omits it when it is null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public virtual string Caption
        {
            get { return caption; }
            set
            {
                if (string.Equals(caption, value, StringComparison.Ordinal)) return;

                caption = value;
                IsChanged = true;
                RaisePropertyChanged(@"Caption");
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public virtual string Comments
        {
            get { return comments; }
            set
            {
                if (string.Equals(comments, value, StringComparison.Ordinal)) return;

                comments = value;
                IsChanged = true;
                RaisePropertyChanged(@"Comments");
            }
        }

        /// <summary>
        /// CreatedBy uses the same ordinal, case-sensitive comparison as the other string setters.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public virtual string CreatedBy
        {
            get { return createdBy; }
            set
            {
                if (string.Equals(createdBy, value, StringComparison.Ordinal)) return;

                createdBy = value;
                IsChanged = true;
                RaisePropertyChanged(@"CreatedBy");
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public virtual DateTime? CreatedOn
        {
            get { return createdOn; }
            set
            {
                if (Equals(createdOn, value)) return;

                createdOn = value;
                IsChanged = true;
                RaisePropertyChanged(@"CreatedOn");
            }
        }

        /// <summary>
        /// Derived from FileName. Path.GetFileNameWithoutExtension returns null for a null
        /// FileName, so an unnamed photo has a null PhotoName and nothing is sent for it.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public virtual string PhotoName
        {
            // Example: a FileName of "photos/pump01.jpg" gives "pump01".
            get => Path.GetFileNameWithoutExtension(FileName);
            // Renaming keeps the folder and the extension of FileName.
            set => FileName = Path.Combine(Path.GetDirectoryName(FileName ?? string.Empty) ?? string.Empty, value + Path.GetExtension(FileName));
        }

        /// <summary>
        /// Height is nullable, so EmitDefaultValue = false drops only null; a height of 0 is still
        /// written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public virtual int? Height
        {
            get { return height; }
            set
            {
                if (Equals(height, value)) return;

                height = value;
                IsChanged = true;
                RaisePropertyChanged(@"Height");
            }
        }

        /// <summary>
        /// Width is omitted only when it is null, the same as Height.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public virtual int? Width
        {
            get { return width; }
            set
            {
                if (Equals(width, value)) return;

                width = value;
                IsChanged = true;
                RaisePropertyChanged(@"Width");
            }
        }

        /// <summary>
        /// NoRating is the enum default (0), so EmitDefaultValue = false leaves an unrated photo's
        /// rating out of data-contract output. A non-nullable enum is never null, so the
        /// JsonProperty setting never omits it from JSON.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public virtual StarRating Rating
        {
            get { return rating; }
            set
            {
                if (rating == value) return;

                rating = value;
                IsChanged = true;
                RaisePropertyChanged(@"Rating");
            }
        }

        /// <summary>
        /// Size is omitted only when it is null; 0 is written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public virtual int? Size
        {
            get { return size; }
            set
            {
                if (Equals(size, value)) return;

                size = value;
                IsChanged = true;
                RaisePropertyChanged(@"Size");
            }
        }

        /// <summary>
        /// Subject goes to both serializers and is omitted from each when it is null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public virtual string Subject
        {
            get { return subject; }
            set
            {
                if (string.Equals(subject, value, StringComparison.Ordinal)) return;

                subject = value;
                IsChanged = true;
                RaisePropertyChanged(@"Subject");
            }
        }

        /// <summary>
        /// DateTaken is the stored date. JSON and the table use this property, while the data
        /// contract takes its "DateTaken" member from DateTakenUtc.
        /// </summary>
        [JsonUploadProperty]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DateTaken
        {
            get { return dateTaken; }
            set
            {
                if (Equals(dateTaken, value)) return;

                dateTaken = value;
                IsChanged = true;
                // DateTakenUtc is raised first because it is rebuilt from this field on every
                // read.
                RaisePropertyChanged(@"DateTakenUtc");
                RaisePropertyChanged(@"DateTaken");
            }
        }

        /// <summary>
        /// JsonIgnore and SQLite's Ignore keep this member out of JSON and out of the table. It
        /// exists for the data contract, where it takes the name "DateTaken".
        /// </summary>
        [DataMember(Name = @"DateTaken", EmitDefaultValue = false)]
        [JsonIgnore, Ignore]
        public UtcDateTime DateTakenUtc
        {
            get
            {
                // A null DateTaken yields null, which EmitDefaultValue = false then leaves out.
                // Otherwise each read wraps the value in a new UtcDateTime.
                if (DateTaken == null) return null;

                return new UtcDateTime(DateTaken.Value);
            }
            set
            {
                if (Equals(DateTakenUtc, value))
                    return;

                IsChanged = true;
                RaisePropertyChanged(@"DateTakenUtc");
            }
        }

        public override string ToString()
        {
            // Returns FileName as it is, so an image without a file name gives null here.
            return FileName;
        }

        /// <summary>
        /// Foreign-key column for ForWorkRequest. Like the other keys, it notifies without setting
        /// IsChanged.
        /// </summary>
        [ForeignKey(typeof (WorkRequest))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? ForWorkRequestId
        {
            get { return forWorkRequestId; }
            set
            {
                if (Equals(forWorkRequestId, value)) return;

                forWorkRequestId = value;
                RaisePropertyChanged(nameof (ForWorkRequestId));
            }
        }

        /// <summary>
        /// The data contract uses "WorkRequest" and JSON uses "ForWorkRequest". Assigning the
        /// object leaves ForWorkRequestId untouched.
        /// </summary>
        [DataMember(Name = @"WorkRequest", EmitDefaultValue = false)]
        [ReferencesOne(@"ForWorkRequestId")]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = @"ForWorkRequest")]
        public virtual WorkRequest ForWorkRequest
        {
            get { return forWorkRequest; }
            set
            {
                if (Equals(forWorkRequest, value)) return;

                forWorkRequest = value;
                IsChanged = true;
                RaisePropertyChanged(@"ForWorkRequest");
            }
        }
    }

    /// <summary>
    /// Plain holder for three optional flags that travel together. Each is nullable, so any one can
    /// be left unset instead of being false.
    /// </summary>
    public class IndicatorIconData
    {
        public bool? Unavailable { get; set; }
        public bool? Completed { get; set; }
        public bool? InAlarm { get; set; }

        /// <summary>
        /// Stores the arguments unchanged, nulls included. The auto-properties stay settable
        /// afterwards.
        /// </summary>
        public IndicatorIconData(bool? unavailable, bool? completed, bool? inAlarm)
        {
            Unavailable = unavailable;
            Completed = completed;
            InAlarm = inAlarm;
        }
    }
}
