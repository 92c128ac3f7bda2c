/*
 * Builds one IndicatorReading per indicator a task asks to be read, and stores the settings that
 * shape that reading. TaskBase.CreateChecksheet calls CreateReading once per indicator in Sequence
 * order and passes a counter that advances only on non-null results. CreateReading copies
 * indicator data onto the reading and may add measurement point readings. It can also seed the
 * shared Indicator's PreviousReadings and merges or replaces instructions according to
 * InstructionOption. Every property setter returns early when the value is unchanged; otherwise it
 * stores the value, raises PropertyChanged and, except for the foreign key, sets IsChanged.
 */
namespace Gallenex.Mobile.Inspections.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using Gallenex.Mobile.Core.Model;

    using JetBrains.Annotations;

    using Newtonsoft.Json;

    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// Base for one indicator a task asks to be read, with its order and optional instruction
    /// override.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public abstract class TaskIndicatorToRead : Persistent, INotifyPropertyChanged
    {
        /// <summary>
        /// Foreign key column behind IndicatorToRead. It has no JsonProperty, so under opt-in
        /// serialization only the database stores it.
        /// </summary>
        private Guid? indicatorToReadId;

        /// <summary>
        /// Navigation object loaded through IndicatorToReadId. CreateReading reads it and may
        /// assign its PreviousReadings.
        /// </summary>
        private Indicator indicatorToRead;

        /// <summary>
        /// Null means neither option applies, so CreateReading copies no instructions onto the
        /// reading.
        /// </summary>
        private IndicatorInstructionOptions? instructionOption;

        /// <summary>
        /// Plain task text. CreateReading uses it only when InstructionOption is set.
        /// </summary>
        private string instructions;

        private string htmlInstructions;

        /// <summary>
        /// Used only by TaskBase for ordering. The reading's own Sequence is the contiguous index
        /// passed to CreateReading, not this value.
        /// </summary>
        private int? sequence;

        /// <summary>
        /// Supplied by derived classes; CreateReading does not use it.
        /// </summary>
        public abstract TaskBase ParentTask { get; }

        /// <summary>
        /// Returns a new reading linked to the checksheet, or null when the indicator needs
        /// multiple measurement points and they are not supported.
        /// </summary>
        public IndicatorReading CreateReading([NotNull] CheckSheet parent, int sequence, bool barcodeScannedDefault, bool supportsMultipleMeasurementPoints, [NotNull] Func<int, string> createMeasurementPointNames)
        {
            // A null indicator is not filtered out here; it still produces a reading, with its
            // indicator-derived fields left null.
            if (this.IndicatorToRead?.HasMultipleMeasurementPoints == true && !supportsMultipleMeasurementPoints)
            {
                // Returning before anything is built means a skipped indicator gets no reading, no
                // measurement points and no change to its PreviousReadings.
                return null;
            }

            // The standard task and work order task are copied as new stubs that carry only
            // UniversalID, not the parent's objects. DataEntryAllowed takes barcodeScannedDefault.
            var returnValue = new IndicatorReading
                                                         {
                                                             UniversalID =
                                                                 Guid.NewGuid(),
                                                             IndicatorToRead =
                                                                 this
                                                                 .IndicatorToRead,
                                                             CreatedFromStandardTask =
                                                                 parent
                                                                     ?.CreatedFromStandardTask
                                                                     != null
                                                                     ? new
                                                                         StandardTask
                                                                     {
                                                                         UniversalID
                                                                             =
                                                                             parent
                                                                                 .CreatedFromStandardTask
                                                                                 .UniversalID
                                                                     }
                                                                     : null,
                                                             CreatedFromWorkOrderTask
                                                                 =
                                                                 parent
                                                                     ?.CreatedFromWorkOrderTask
                                                                     != null
                                                                     ? new
                                                                         WorkOrderTask
                                                                     {
                                                                         UniversalID
                                                                             =
                                                                             parent
                                                                                 .CreatedFromWorkOrderTask
                                                                                 .UniversalID
                                                                     }
                                                                     : null,
                                                             CollectedOnChecksheet
                                                                 =
                                                                 parent,
                                                             LastUpdatedOn =
                                                                 DateTime
                                                                 .UtcNow,
                                                             UOMIdentifier = this
                                                                 .IndicatorToRead
                                                                 ?.UOMIdentifier,
                                                             DataEntryAllowed
                                                                 =
                                                                 barcodeScannedDefault,
                                                             Sequence =
                                                                 sequence,
                                                             HasMultipleMeasurementPoints
                                                                 =
                                                                 this
                                                                 .IndicatorToRead
                                                                 ?.HasMultipleMeasurementPoints,
                                                             MeasurementPointReadings
                                                                 =
                                                                 new
                                                                     List
                                                                     <MeasurementPointReading
                                                                     >()
                                                         };

            // Measurement point readings are created only when the indicator reports multiple
            // points; otherwise the list stays empty.
            if (returnValue.HasMultipleMeasurementPoints == true)
            {
                // HasMultipleMeasurementPoints is a nullable bool copied from the indicator, so a
                // null indicator gives null and skips this branch. Only this branch passes parent
                // and the names callback on.
                returnValue.CreateMeasurementPointReadings(parent, createMeasurementPointNames);
            }

            // returnValue.IndicatorToRead is the same object as this.IndicatorToRead, so a null
            // here means there is nothing to seed.
            if (returnValue.IndicatorToRead != null)
            {
                // When the indicator has no previous readings, they are seeded with its most
                // recent reading. This changes the shared Indicator, not just the new reading.
                if (returnValue.IndicatorToRead.PreviousReadings == null
                    || returnValue.IndicatorToRead.PreviousReadings.Count == 0)
                {
                    if (returnValue.IndicatorToRead.MostRecentReading != null)
                    {
                        // The list holds exactly one item, MostRecentReading. A later call for the
                        // same Indicator sees Count 1 and leaves it alone.
                        returnValue.IndicatorToRead.PreviousReadings = new[]
                        {
                            returnValue.IndicatorToRead.MostRecentReading
                        }.ToList();
                    }
                }
            }

            // A null or unrecognised InstructionOption leaves the reading's instructions unset, so
            // the indicator's own instructions are not copied either.
            switch (this.InstructionOption)
            {
                // Plain and HTML text are decided separately. For example, an indicator with plain
                // text but no HTML gets joined plain text and only the task's HTML. A null task
                // text after "Check seal" still leaves "Check seal" followed by a newline, because
                // concatenating null adds nothing.
                case IndicatorInstructionOptions.InAdditionTo:
                    // Indicator text comes first, then a newline, then the task text. For example,
                    // "Check seal" and "Torque 20" give "Check seal" on one line and "Torque 20"
                    // on the next. An empty indicator text yields only the task text.
                    returnValue.Instructions =
                        !string.IsNullOrEmpty(this.IndicatorToRead?.Instructions)
                            ? this.IndicatorToRead?.Instructions
                              + Environment.NewLine + this.Instructions
                            : this.Instructions;
                    // HTML is joined with no separator, so each fragment must be well formed on
                    // its own.
                    returnValue.HtmlInstructions =
                        !string.IsNullOrEmpty(
                            this.IndicatorToRead?.HtmlInstructions)
                            ? this.IndicatorToRead?.HtmlInstructions
                              + this.HtmlInstructions
                            : this.HtmlInstructions;
                    break;
                // The task's text replaces the indicator's, even when the task's text is null.
                case IndicatorInstructionOptions.Replacement:
                    // Both fields are assigned from the task, so the indicator's texts are never
                    // consulted in this case.
                    returnValue.Instructions = this.Instructions;
                    returnValue.HtmlInstructions = this.HtmlInstructions;
                    break;
                default:
                    break;
            }

            // The reading is not added to parent.Readings here; TaskBase.CreateChecksheet adds it
            // and advances its counter.
            return returnValue;
        }

        /// <summary>
        /// As with TaskBase.TaskAssetId, setting only this key raises PropertyChanged without
        /// marking the object changed; the IndicatorToRead setter does mark it.
        /// </summary>
        [ForeignKey(typeof(Indicator))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? IndicatorToReadId
        {
            get
            {
                return this.indicatorToReadId;
            }

            set
            {
                // Nullable.Equals treats two nulls as equal, so assigning null over null raises no
                // event.
                if (Nullable.Equals(this.indicatorToReadId, value))
                {
                    return;
                }

                this.indicatorToReadId = value;
                this.RaisePropertyChanged(nameof(this.IndicatorToReadId));
            }
        }

        /// <summary>
        /// CascadeOperation.All makes inserts, reads and deletes of this object apply to the
        /// referenced Indicator as well. A null indicator is left out of the JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [ReferencesOne(nameof(IndicatorToReadId), CascadeOperations = CascadeOperation.All)]
        public Indicator IndicatorToRead
        {
            get
            {
                return this.indicatorToRead;
            }

            set
            {
                // The static object.Equals returns true for two nulls and otherwise defers to the
                // indicator's own Equals. An equal but distinct instance is therefore not stored
                // and raises no event.
                if (Equals(this.indicatorToRead, value))
                {
                    return;
                }

                this.indicatorToRead = value;
                // The flag is set before the event, so PropertyChanged handlers already see
                // IsChanged as true.
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.IndicatorToRead));
            }
        }

        /// <summary>
        /// A null option is left out of the JSON. When it is read back, the property stays null and
        /// instructions are not copied.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IndicatorInstructionOptions? InstructionOption
        {
            get
            {
                return this.instructionOption;
            }

            set
            {
                if (Nullable.Equals(this.instructionOption, value))
                {
                    return;
                }

                this.instructionOption = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.InstructionOption));
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Instructions
        {
            get
            {
                return this.instructions;
            }

            set
            {
                // The ordinal comparison is case-sensitive, so "seal" to "Seal" counts as an edit
                // and marks the object changed.
                if (StringComparer.Ordinal.Equals(this.instructions, value))
                {
                    return;
                }

                this.instructions = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.Instructions));
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string HtmlInstructions
        {
            get
            {
                return this.htmlInstructions;
            }

            set
            {
                // Same ordinal check as Instructions. Any byte-level difference in the HTML,
                // including whitespace, counts as a change.
                if (StringComparer.Ordinal.Equals(this.htmlInstructions, value))
                {
                    return;
                }

                this.htmlInstructions = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.HtmlInstructions));
            }
        }

        /// <summary>
        /// A null value is omitted from the JSON and sorts ahead of every numbered indicator in
        /// TaskBase.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Sequence
        {
            get
            {
                return this.sequence;
            }

            set
            {
                if (Nullable.Equals(this.sequence, value))
                {
                    return;
                }

                this.sequence = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.Sequence));
            }
        }

        /// <summary>
        /// Stored and serialized as these numbers, so existing values must not be renumbered.
        /// </summary>
        public enum IndicatorInstructionOptions
        {
            /// <summary>
            /// Keeps the indicator's instructions and appends the task's, as in the InAdditionTo
            /// case of CreateReading.
            /// </summary>
            InAdditionTo = 10,

            /// <summary>
            /// The task's instructions replace the indicator's outright, including with null.
            /// </summary>
            Replacement = 20
        }
    }
}
