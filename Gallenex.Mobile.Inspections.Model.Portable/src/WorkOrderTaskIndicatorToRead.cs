/*
 * Links one indicator-to-read entry to its owning WorkOrderTask through a foreign key and a
 * navigation property, and exposes that parent as the base ParentTask.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Model
{
    /// <summary>
    ///  Represents an Indicator that needs to be read for a WorkOrderTask.
    /// </summary>
    [Table(nameof(WorkOrderTaskIndicatorToRead))]
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class WorkOrderTaskIndicatorToRead : TaskIndicatorToRead, INotifyPropertyChanged
    {
        private Guid? parentWorkOrderTaskId;
        private WorkOrderTask parentWorkOrderTask;

        /// <summary>
        /// Not a column; null until ParentWorkOrderTask is set or loaded.
        /// </summary>
        [Ignore]
        public override TaskBase ParentTask => ParentWorkOrderTask;

        [ForeignKey(typeof(WorkOrderTask)), EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? ParentWorkOrderTaskId
        {
            get { return parentWorkOrderTaskId; }
            set
            {
                // Leaves IsChanged alone, so changing only the key does not mark the entry
                // changed.
                if (Nullable.Equals(parentWorkOrderTaskId, value))
                    return;
                parentWorkOrderTaskId = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Without JsonProperty, this back reference is not serialized in opt-in mode, so no loop
        /// arises from it.
        /// </summary>
        [ReferencesOne(nameof(ParentWorkOrderTaskId))]
        public WorkOrderTask ParentWorkOrderTask
        {
            get { return parentWorkOrderTask; }
            set
            {
                if (Equals(parentWorkOrderTask, value))
                    return;
                parentWorkOrderTask = value;
                IsChanged = true;
                // ParentTask reads this property, so its notification goes out as well.
                RaisePropertyChanged(nameof(ParentTask));
                RaisePropertyChanged();
            }
        }
    }
}
