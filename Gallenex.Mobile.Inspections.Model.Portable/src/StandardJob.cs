/*
 * Carries a job number on a persistent entity. The setter skips values that are ordinal-equal;
 * otherwise it marks the entity changed and raises a change notification. Null values are left out
 * of the JSON.
 */
using System;
using System.ComponentModel;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;

namespace Gallenex.Mobile.Inspections.Model
{
    [JsonObject(MemberSerialization.OptIn), global::System.Runtime.Serialization.DataContract(Namespace = "")]
    public sealed class StandardJob : Persistent, INotifyPropertyChanged
    {
        private string jobNumber;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string JobNumber
        {
            get { return jobNumber; }
            set
            {
                if (string.Equals(jobNumber, value, StringComparison.Ordinal))
                    return;

                jobNumber = value;
                IsChanged = true;

                RaisePropertyChanged();
            }
        }
    }
}
