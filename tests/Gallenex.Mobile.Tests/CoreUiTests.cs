using System;
using Gallenex.Mobile.Core.Behaviors;
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Controls;
using Gallenex.Mobile.Core.Converters;
using Gallenex.Mobile.Core.Styles;
using Xamarin.Forms;
using Xunit;

// The tests share process-wide state (the IoC container, the session, the device screen), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gallenex.Mobile.Tests
{
    /// <summary>The core's UI rules the jobs rest on: the number check of entries, the activity list's date colours.</summary>
    [Collection("Device screen")]
    public class CoreUiTests
    {
        [Fact]
        public void A_number_entry_takes_numbers_within_its_limits_and_refuses_the_rest()
        {
            // The settings page's session duration: hours, not below 0 (J22).
            var entry = new NumericEntry();
            var check = new NumberValidatorBehavior { MinValue = 0, ImposeLimits = true, ValueProvided = 8 };
            entry.Behaviors.Add(check);
            Assert.Equal("8", entry.Text);

            entry.Text = "2.5";
            Assert.Equal(2.5, check.ValueProvided);
            entry.Text = "-1";
            Assert.Equal(2.5, check.ValueProvided);
            Assert.False(check.IsValid);
            entry.Text = "abc";
            Assert.Equal(2.5, check.ValueProvided);
            entry.Text = "";
            Assert.Null(check.ValueProvided);
            Assert.True(check.IsValid);

            // An activity list date: overdue and incomplete in the alert colour, complete in the good colour.
            var colour = new DateToTextColourConverter();
            var theme = new Theme();
            Assert.Equal(theme.AlertColourPrimary, colour.Convert(new DateToTextCriteriaInformation(DateTime.Today.AddDays(-2), 40), typeof(Color), null, null));
            Assert.Equal(theme.GoodColourPrimary, colour.Convert(new DateToTextCriteriaInformation(DateTime.Today.AddDays(-2), 100), typeof(Color), null, null));
            Assert.Equal(theme.TextColour, colour.Convert(new DateToTextCriteriaInformation(DateTime.Today.AddDays(3), 0), typeof(Color), null, null));
        }
    }
}
