using System;

namespace Gallenex.Mobile.Core.Collections
{
    /// <summary>What the date-to-text-colour converter needs to colour an activity's date.</summary>
    public class DateToTextCriteriaInformation
    {
        public DateToTextCriteriaInformation(DateTime? activityDate, int? percentComplete)
        {
            ActivityDate = activityDate;
            PercentComplete = percentComplete;
        }

        public DateTime? ActivityDate { get; }

        public int? PercentComplete { get; }
    }
}
