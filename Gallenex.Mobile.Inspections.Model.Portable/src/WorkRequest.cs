/*
 * Defines a persisted, change-tracked request for work on a site or asset, with a title,
 * description, requester, creation time and attached photos. Each reference property pairs a
 * hidden foreign-key Guid with an object that SQLiteNetExtensions resolves through it. Setting an
 * object marks the request changed, while setting only the key raises PropertyChanged. IsChanged
 * also reports true when any photo is changed, so edits to photos count as edits to the request.
 * CreatedOn is the stored and JSON value, and CreatedOnUtc is a view of it that DataContract
 * serialization emits under the name "CreatedOn".
 */
namespace Gallenex.Mobile.Inspections.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;

    using Gallenex.Mobile.Core.Model;
    using Gallenex.Mobile.Core.Model.Attributes;

    using Newtonsoft.Json;

    using SQLite;

    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// The SQLite table is named WorkRequest, while DataContract serialization names the type
    /// DotNetWorkRequest. JSON includes only members marked JsonProperty.
    /// </summary>
    [Table("WorkRequest")]
    [DataContract(Name = "DotNetWorkRequest", Namespace = "")]
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    [CreatesUploadTransaction(ClassName = "WorkRequest")]
    public class WorkRequest : Persistent, INotifyPropertyChanged
    {
        /// <summary>
        /// This field backs the overridden IsChanged and holds only the request's own flag, not its
        /// photos' state.
        /// </summary>
        private bool _isChanged;

        private bool createdLocallyValue;

        private Guid? siteIdValue;

        private Site siteValue;

        private Guid? assetToWorkOnIdValue;

        private Asset assetToWorkOnValue;

        private string titleValue;

        private string longDescriptionValue;

        private Guid? requesterIdValue;

        private Employee requesterValue;

        private DateTime? createdAtValue;

        /// <summary>
        /// The collection starts empty rather than null, so IsChanged can enumerate it on a new
        /// instance.
        /// </summary>
        private ObservableCollection<Image> photos = new ObservableCollection<Image>();

        /// <summary>
        /// The SQLite Ignore attribute keeps the change flag out of the table.
        /// </summary>
        [Ignore]
        public override bool IsChanged
        {
            get
            {
                // This is true if the request itself or any photo is flagged. For example, a
                // request whose own flag is false but has one changed photo still reports true.
                return this._isChanged || this.Photos.Any(photo => photo.IsChanged);
            }

            // The setter has no equality check, so every assignment raises PropertyChanged.
            // Setting false clears only the request's own flag, so the getter still returns true
            // while any photo stays changed.
            set
            {
                this._isChanged = value;
                this.RaisePropertyChanged(nameof(this.IsChanged));
            }
        }

        public bool CreatedLocally
        {
            get
            {
                return this.createdLocallyValue;
            }

            // The getter and setter compare with == because the field is a bool; repeating the
            // current value does nothing.
            set
            {
                if (this.createdLocallyValue == value)
                {
                    return;
                }

                this.createdLocallyValue = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.CreatedLocally));
            }
        }

        /// <summary>
        /// SiteId is the foreign key SQLiteNetExtensions uses for Site. Changing it raises
        /// PropertyChanged but leaves IsChanged as it was.
        /// </summary>
        [ForeignKey(typeof(Site))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? SiteId
        {
            get
            {
                return this.siteIdValue;
            }

            set
            {
                if (Nullable.Equals(this.siteIdValue, value))
                {
                    return;
                }

                this.siteIdValue = value;
                this.RaisePropertyChanged(nameof(this.SiteId));
            }
        }

        /// <summary>
        /// EmitDefaultValue = false and NullValueHandling.Ignore leave a null site out of
        /// DataContract and JSON output.
        /// </summary>
        [DataMember(Name = "Site", EmitDefaultValue = false)]
        [ReferencesOne(nameof(SiteId))]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Site Site
        {
            get
            {
                return this.siteValue;
            }

            set
            {
                if (Equals(this.siteValue, value))
                {
                    return;
                }

                this.siteValue = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.Site));
            }
        }

        /// <summary>
        /// AssetToWorkOnId is the foreign key SQLiteNetExtensions uses for AssetToWorkOn, and like
        /// SiteId it does not set IsChanged.
        /// </summary>
        [ForeignKey(typeof(Asset))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? AssetToWorkOnId
        {
            get
            {
                return this.assetToWorkOnIdValue;
            }

            set
            {
                if (Nullable.Equals(this.assetToWorkOnIdValue, value))
                {
                    return;
                }

                this.assetToWorkOnIdValue = value;
                this.RaisePropertyChanged(nameof(this.AssetToWorkOnId));
            }
        }

        /// <summary>
        /// Unlike Site, this reference has no cascade options, so only the key link through
        /// AssetToWorkOnId is managed.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [ReferencesOne(nameof(AssetToWorkOnId))]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Asset AssetToWorkOn
        {
            get
            {
                return this.assetToWorkOnValue;
            }

            set
            {
                if (Equals(this.assetToWorkOnValue, value))
                {
                    return;
                }

                this.assetToWorkOnValue = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.AssetToWorkOn));
            }
        }

        [DataMember(Name = "Title", EmitDefaultValue = false)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Title
        {
            get
            {
                return this.titleValue;
            }

            set
            {
                // The ordinal comparison is case-sensitive; null and null are equal, so clearing
                // an already empty title is a no-op.
                if (StringComparer.Ordinal.Equals(this.titleValue, value))
                {
                    return;
                }

                this.titleValue = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.Title));
            }
        }

        [DataMember(Name = "LongDescription", EmitDefaultValue = false)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string LongDescription
        {
            get
            {
                return this.longDescriptionValue;
            }

            set
            {
                if (StringComparer.Ordinal.Equals(this.longDescriptionValue, value))
                {
                    return;
                }

                this.longDescriptionValue = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.LongDescription));
            }
        }

        /// <summary>
        /// RequesterId is the Employee key SQLiteNetExtensions uses for Requester, and changing it
        /// does not set IsChanged.
        /// </summary>
        [ForeignKey(typeof(Employee))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? RequesterId
        {
            get
            {
                return this.requesterIdValue;
            }

            set
            {
                if (Nullable.Equals(this.requesterIdValue, value))
                {
                    return;
                }

                this.requesterIdValue = value;
                this.RaisePropertyChanged(nameof(this.RequesterId));
            }
        }

        /// <summary>
        /// The JSON name is set explicitly to "Requester", matching the DataContract name.
        /// </summary>
        [DataMember(Name = "Requester", EmitDefaultValue = false)]
        [JsonProperty(PropertyName = "Requester", NullValueHandling = NullValueHandling.Ignore)]
        [ReferencesOne(nameof(RequesterId))]
        public Employee Requester
        {
            get
            {
                return this.requesterValue;
            }

            set
            {
                if (Equals(this.requesterValue, value))
                {
                    return;
                }

                this.requesterValue = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.Requester));
            }
        }

        /// <summary>
        /// This property is the stored value for the creation time; CreatedOnUtc derives from it.
        /// </summary>
        [JsonUploadProperty]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? CreatedOn
        {
            get
            {
                return this.createdAtValue;
            }

            set
            {
                if (Nullable.Equals(this.createdAtValue, value))
                {
                    return;
                }

                this.createdAtValue = value;
                this.IsChanged = true;
                // CreatedOnUtc is computed from this field, so its listeners are notified as well.
                this.RaisePropertyChanged(nameof(this.CreatedOnUtc));
                this.RaisePropertyChanged(nameof(this.CreatedOn));
            }
        }

        /// <summary>
        /// The SQLite Ignore and JsonIgnore attributes leave this out of the table and JSON.
        /// DataContract serialization emits it under the name "CreatedOn", where CreatedOn itself
        /// has no DataMember.
        /// </summary>
        [DataMember(Name = "CreatedOn", EmitDefaultValue = false)]
        [Ignore]
        [JsonIgnore]
        public UtcDateTime CreatedOnUtc
        {
            get
            {
                // The getter returns null when CreatedOn has no value, which EmitDefaultValue =
                // false then omits. Otherwise each call wraps CreatedOn in a new UtcDateTime.
                if (!this.CreatedOn.HasValue)
                {
                    return null;
                }

                return new UtcDateTime(this.CreatedOn.Value);
            }

            set
            {
                if (Equals(this.CreatedOnUtc, value))
                {
                    return;
                }

                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.CreatedOnUtc));
            }
        }

        /// <summary>
        /// OneToMany links photos through the ForWorkRequestId column on Image.
        /// CascadeOperation.All lets SQLiteNetExtensions read, insert and delete them together with
        /// the request.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [OneToMany("ForWorkRequestId", CascadeOperations = CascadeOperation.All)]
        public ObservableCollection<Image> Photos
        {
            get
            {
                return this.photos;
            }

            set
            {
                // ObservableCollection does not override Equals, so this compares references, and
                // assigning the same instance is a no-op.
                if (Equals(this.photos, value))
                {
                    return;
                }

                this.photos = value;
                // Assigning IsChanged already raises this notification, so listeners receive it
                // twice.
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.IsChanged));
                this.RaisePropertyChanged(nameof(this.Photos));
            }
        }
    }
}
