namespace Gallenex.Mobile.Inspections.Model
{
    using System;

    using Gallenex.Mobile.Core.Model;

    using SQLite;

    /// <summary>
    ///     Itendetifeis each task that has been uploaded to ensure that we don't
    ///     attempt to re-upload them if
    ///     a network connection is eliminated.
    /// </summary>
    [Table("UploadedItem")]
    public sealed class UploadedItem : Persistent
    {
        private Guid? activityIdValue;

        private Guid? checksheetIdValue;

        /// <summary>
        ///     Initializes a new instance of the <see cref="UploadedItem" /> class.
        /// </summary>
        public UploadedItem()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="UploadedItem" /> class.</summary>
        /// <param name="uploaded">The uploaded.</param>
        /// <exception cref="System.ArgumentNullException">uploaded</exception>
        public UploadedItem(DataCollectionSet uploaded)
        {
            if (uploaded == null)
            {
                throw new ArgumentNullException(nameof(uploaded));
            }

            // Records when the upload was noted, using the LastDownloadedAt field.
            UniversalID = Guid.NewGuid();
            LastDownloadedAt = DateTime.UtcNow;
            ActivityId = uploaded.UniversalID;
            // May be null when the set has no assigned checksheet. Matches then treats this record
            // as covering every set with the same activity id.
            ChecksheetId = uploaded.AssignedChecksheetId;
        }

        /// <summary>Gets or sets the activity identifier.</summary>
        /// <value>The activity identifier.</value>
        public Guid? ActivityId
        {
            get
            {
                return this.activityIdValue;
            }

            set
            {
                if (Nullable.Equals(this.activityIdValue, value))
                {
                    return;
                }

                this.activityIdValue = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.ActivityId));
            }
        }

        /// <summary>Gets or sets the checksheet identifier.</summary>
        /// <value>The checksheet identifier.</value>
        public Guid? ChecksheetId
        {
            get
            {
                return this.checksheetIdValue;
            }

            set
            {
                if (Nullable.Equals(this.checksheetIdValue, value))
                {
                    return;
                }

                this.checksheetIdValue = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.ChecksheetId));
            }
        }

        /// <summary>Matcheses the specified item.</summary>
        /// <param name="item">The item.</param>
        public bool Matches(DataCollectionSet item)
        {
            if (item == null)
            {
                return false;
            }

            // The activity id must match first; the checksheet id only narrows the match.
            if (Nullable.Equals(this.ActivityId, item.UniversalID))
            {
                // A record with no checksheet id matches any checksheet for the activity.
                if (this.ChecksheetId == null)
                {
                    return true;
                }

                if (Nullable.Equals(this.ChecksheetId, item.AssignedChecksheetId))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
