/*
 * Declares the contract for a page model bound to one indicator reading. It exposes the collected
 * value and its limits, the alarm and indicator state, cumulative and measurement-point flags,
 * lower-reading reasons, notes and display colours. Most members are nullable, so an implementer
 * may report any of these as not known. Only a few members are settable, so the rest are derived
 * or fixed by the implementer.
 */
using System;
using System.Collections.Generic;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.PageModels;
using Xamarin.Forms;
using static Gallenex.Mobile.Inspections.Model.IndicatorReading;

namespace Gallenex.Mobile.Inspections.Interfaces
{
    /// <summary>
    /// Implementers must also satisfy IPhotoItemPageModel.
    /// </summary>
    public interface IReadingPageModel : IPhotoItemPageModel
    {
        bool CumulativeCollected { get; }

        CheckSheet CurrentCheckSheet { get; }
        double? CurrentMeterReading { get; }

        /// <summary>
        /// Settable and of the same type as the values in IndicatorStates and IndicatorStateMap.
        /// </summary>
        IndicatorStatePageModel CurrentState { get; set; }

        bool CurrentStateEnabled { get; }

        bool CurrentStateInAlarm { get; }

        bool CurrentStateNotInAlarm { get; }
        bool EnterMeasurementPointsVisible { get; }
        /// <summary>
        /// Nullable settable flags here and at LimitExceeded allow three states, with null distinct
        /// from false.
        /// </summary>
        bool? Fixed { get; set; }
        bool? HasMultipleMeasurementPoints { get; }
        double? HighLimit { get; }
        IList<IndicatorStatePageModel> IndicatorStates { get; }
        bool? IsCumulative { get; }

        bool IsStateOrValueNotDefault { get; }
        bool IsVariableMeasurementPointsType { get; }

        /// <summary>
        /// Keyed by IndicatorState, which comes from the static import of IndicatorReading.
        /// </summary>
        Dictionary<IndicatorState, IndicatorStatePageModel> IndicatorStateMap { get; }

        Color? LabelTextColour { get; set; }
        Color? LabelColour { get; set; }

        bool? LimitExceeded { get; set; }

        double? LowLimit { get; }

        bool? LowerCumulativeReading { get; }

        bool NonCumulativeCollected { get; }

        string Notes { get; set; }

        int? NumberOfMeasurementPoints { get; }

        bool? ReadingEntered { get; }

        string ReadingName { get; }

        /// <summary>
        /// LowerReadingReason comes from that same import, and ValidReasonsForLowerReading lists
        /// the choices.
        /// </summary>
        LowerReadingReason? ReasonForLowerReading { get; set; }

        FontImageSource ReasonForLowerReadingIcon { get; }

        bool? ReasonForLowerReadingValid { get; }

        int? Sequence { get; }

        int? ReliableSequence { get; }

        Color? StackLayoutBackgroundColour { get; set; }

        Guid? UniversalID { get; }

        string UnitOfMeasure { get; }
        IEnumerable<LowerReadingReason> ValidReasonsForLowerReading { get; }
        double? ValueCollected { get; set; }

        bool? ValueCollectedEnabled { get; }

        bool? ValueCollectedVisible { get; }
    }
}
