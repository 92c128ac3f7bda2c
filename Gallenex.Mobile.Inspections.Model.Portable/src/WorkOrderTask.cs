/*
 * Models a work order task that owns a cascading list of indicators to read, matched on each
 * child's ParentWorkOrderTaskId, plus a work order number. TaskIndicators presents that list to
 * TaskBase callers as the base type. It is not a column but, unlike the standard task's, it is
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Model
{
    [Table(nameof(WorkOrderTask))]
    [JsonObject(MemberSerialization.OptIn), global::System.Runtime.Serialization.DataContract(Namespace = "")]
    public sealed class WorkOrderTask : TaskBase, INotifyPropertyChanged
    {
        private string workOrderNumber;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string WorkOrderNumber
        {
            get { return workOrderNumber; }
            set
            {
                if (string.Equals(workOrderNumber, value, StringComparison.Ordinal))
                    return;

                workOrderNumber = value;
                IsChanged = true;

                RaisePropertyChanged();
            }
        }

        private List<WorkOrderTaskIndicatorToRead> workOrderIndicators;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore), OneToMany(nameof(WorkOrderTaskIndicatorToRead.ParentWorkOrderTaskId), CascadeOperations = CascadeOperation.All)]
        public List<WorkOrderTaskIndicatorToRead> WorkOrderTaskIndicators
        {
            get { return workOrderIndicators; }
            set
            {
                // This checks the list instance by reference, so in-place edits raise nothing.
                if (Equals(workOrderIndicators, value))
                    return;
                workOrderIndicators = value;
                IsChanged = true;

                // The name is a string literal and must match the TaskIndicators property if
                // either one is renamed.
                RaisePropertyChanged("TaskIndicators");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A null list yields an empty sequence, and the cast always succeeds because each item
        /// derives from TaskIndicatorToRead.
        /// </summary>
        [Ignore, JsonProperty(NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore)]
        public override IEnumerable<TaskIndicatorToRead> TaskIndicators => WorkOrderTaskIndicators?.Cast<TaskIndicatorToRead>() ?? Enumerable.Empty<TaskIndicatorToRead>();
    }
}
