/*
 * Extends SettingsBase with inspection-specific settings: three owned child lists, several
 * nullable flags, an assigned mobile PC and a maximum photo size. Each setter returns early when
 * the value compares equal. Otherwise it stores the value, sets IsChanged (except for the
 * AssignedMobilePCId key) and raises a change notification. The child lists are one-to-many
 * relations keyed on the children's SettingsId column with all cascade operations, so
 * SQLiteNetExtensions' recursive read, write and delete calls carry the children along with the
 * settings row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(nameof(Settings))]
    [global::System.Runtime.Serialization.DataContract(Namespace = "")]
    public sealed class Settings : SettingsBase, INotifyPropertyChanged
    {
        private List<AssetOperatingCondition> assetOperatingConditions;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), OneToMany("SettingsId", CascadeOperations = CascadeOperation.All)]
        public List<AssetOperatingCondition> AssetOperatingConditions
        {
            get { return assetOperatingConditions; }
            set
            {
                // List<T> does not override Equals, so this is a reference check. Assigning a new
                // list with identical items still marks the settings changed, while adding to or
                // removing from the current list raises nothing.
                if (Equals(assetOperatingConditions, value))
                    return;
                assetOperatingConditions = value;
                IsChanged = true;
                RaisePropertyChanged();
            }
        }

        private bool? enforceRouteCompliance;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? EnforceRouteCompliance
        {
            get { return enforceRouteCompliance; }
            set
            {
                // Nullable.Equals treats two nulls as equal; moving from null to false still
                // counts as a change.
                if (Nullable.Equals(enforceRouteCompliance, value))
                    return;

                enforceRouteCompliance = value;
                IsChanged = true;

                RaisePropertyChanged();
            }
        }

        private Guid? assignedMobilePCid;

        [ForeignKey(typeof(MobilePC)), EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? AssignedMobilePCId
        {
            get { return assignedMobilePCid; }
            // This setter does not set IsChanged, so changing only the key leaves the change flag
            // as it was. AssignedMobilePC is the navigation property resolved through this key.
            set
            {
                if (Nullable.Equals(assignedMobilePCid, value))
                    return;
                assignedMobilePCid = value;
                RaisePropertyChanged();
            }
        }

        private MobilePC assignedMobilePC;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), ReferencesOne(nameof(AssignedMobilePCId))]
        public MobilePC AssignedMobilePC
        {
            get { return assignedMobilePC; }
            set
            {
                // Compared with object.Equals, so equality here is whatever MobilePC defines,
                // which is reference identity unless that type overrides Equals.
                if (Equals(assignedMobilePC, value))
                    return;

                assignedMobilePC = value;
                IsChanged = true;

                RaisePropertyChanged();
            }
        }

        private bool? fetchFluidSampleData;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? FetchFluidSampleData
        {
            get { return fetchFluidSampleData; }
            set
            {
                if (Nullable.Equals(fetchFluidSampleData, value))
                    return;
                fetchFluidSampleData = value;
                IsChanged = true;

                RaisePropertyChanged();
            }
        }

        private bool? fetchMeasurementPointData;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? FetchMeasurementPointData
        {
            get { return fetchMeasurementPointData; }
            set
            {
                if (Nullable.Equals(fetchMeasurementPointData, value))
                    return;
                fetchMeasurementPointData = value;
                IsChanged = true;

                RaisePropertyChanged();
            }
        }

        private List<FluidSampleBottleLabel> fluidSampleBottleLabels;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), OneToMany("SettingsId", CascadeOperations = CascadeOperation.All)]
        public List<FluidSampleBottleLabel> FluidSampleBottleLabels
        {
            get { return fluidSampleBottleLabels; }
            set
            {
                // A reference comparison, as for the other lists: only assigning a different list
                // instance counts as a change.
                if (Equals(fluidSampleBottleLabels, value))
                    return;
                fluidSampleBottleLabels = value;

                IsChanged = true;
                RaisePropertyChanged();
            }
        }

        private List<FluidSampleSyringeLabel> fluidSampleSyringeLabels;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), OneToMany("SettingsId", CascadeOperations = CascadeOperation.All)]
        public List<FluidSampleSyringeLabel> FluidSampleSyringeLabels
        {
            get { return fluidSampleSyringeLabels; }
            set
            {
                if (Equals(fluidSampleSyringeLabels, value))
                    return;
                fluidSampleSyringeLabels = value;

                IsChanged = true;
                RaisePropertyChanged();
            }
        }

        private MaximumPhotoSize? inspectionPhotoSize;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public new MaximumPhotoSize? InspectionPhotoMaxSize
        {
            get { return inspectionPhotoSize; }
            set
            {
                if (Nullable.Equals(inspectionPhotoSize, value))
                    return;

                inspectionPhotoSize = value;

                IsChanged = true;

                RaisePropertyChanged();
            }
        }
    }
}
