/*
 * Links one indicator-to-read entry to its owning StandardTask through a foreign key and a
 * navigation property, and exposes that parent through the base ParentTask.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Model
{
    /// <summary>
    ///  Represents an Indicator that needs to be read for a StandardTask.
    /// </summary>
    [Table(nameof(StandardTaskIndicatorToRead))]
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class StandardTaskIndicatorToRead : TaskIndicatorToRead, INotifyPropertyChanged
    {
        private Guid? parentStandardTaskId;
        private StandardTask parentStandardTask;

        [ForeignKey(typeof(StandardTask)), EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? ParentStandardTaskId
        {
            get { return parentStandardTaskId; }
            // Leaves IsChanged untouched, so assigning only the key does not mark the entry
            // changed.
            set
            {
                if (Nullable.Equals(parentStandardTaskId, value))
                    return;
                parentStandardTaskId = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Json.NET skips this back reference when writing it would loop into the task already
        /// being written.
        /// </summary>
        [ReferencesOne(nameof(ParentStandardTaskId)),
         JsonProperty(NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore)]
        public StandardTask ParentStandardTask
        {
            get { return parentStandardTask; }
            set
            {
                if (Equals(parentStandardTask, value))
                    return;
                parentStandardTask = value;
                IsChanged = true;
                // ParentTask is derived from this property, so its notification is raised as well.
                RaisePropertyChanged(nameof(ParentTask));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Not a column; returns null until the parent is set or loaded.
        /// </summary>
        [Ignore]
        public override TaskBase ParentTask => ParentStandardTask;
    }
}
