/*
 * Opens checksheets from a PC's activity list and drives them with text commands, checking
 * readings, derived states, progress, scans, notes, instructions, history and clearing. Open signs
 * in, dismisses the release notes, picks the PC and taps the activity, and it can switch to the
 * tabbed layout first through SinglePageOff. Type enters a value in the card's [Reading] field.
 * Assertions match page fragments and resource strings through the C and R aliases, and progress
 * percentages follow the completed share of the readings, such as 1 of 4 giving 25%.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Gallenex.Mobile.Core.Interfaces;
using Xunit;
using C = Gallenex.Mobile.Core.Resources;
using R = Gallenex.Mobile.Inspections.Resources;

namespace Gallenex.Mobile.Tests
{
    /// <summary>
    /// J04–J06, J08–J10, J12, J13, J18: a checksheet opened from the activity list (the route task built on the
    /// device, the work order downloaded with its lists), its readings, scans, notes, instructions and history.
    /// </summary>
    [Collection("Device screen")]
    public class ChecksheetJobTests
    {
        /// <summary>Signs in, closes the release notes and opens <paramref name="activity"/> of <paramref name="pc"/>.</summary>
        static RunningApp Open(string activity, string user = "ann", string pc = "Route tablet 1", bool tabbed = false)
        {
            // The password is the user name plus "123", so "bob" signs in with "bob123".
            var app = new RunningApp(user: user, password: user + "123");
            app.Do("tap Close");
            app.Do($"tap {pc}");
            // The layout switch is made from the PC's activity list, before the activity is
            // tapped.
            if (tabbed) SinglePageOff(app);

            app.Do($"tap {activity}");
            return app;
        }

        /// <summary>Settings: the single-page switch off (tabbed checksheet with a split list and detail).</summary>
        static void SinglePageOff(RunningApp app)
        {
            app.Do("tap Settings");
            // Number turns the "switch:" label into the index that the toggle command takes.
            app.Do($"toggle {app.Number("switch:")}");
            app.Do("tap OK");
        }

        /// <summary>
        /// Returns the page after typing so callers can assert on it straight away.
        /// </summary>
        static string Type(RunningApp app, string value) => app.Do($"type {app.Number("[Reading]")} {value}");

        [Fact]
        public void Both_kinds_of_checksheet_open_with_their_tabs_in_both_screen_modes()
        {
            // Open leaves the default single-page mode on, which shows the checksheet title and
            // the card with its position.
            using var app = Open("Pump round");
            Assert.Contains("=== Pump round ===", app.Page);
            Assert.Contains("Motor vibration | M-12 - Pump motor | 4 of 4", app.Page);
            Assert.Contains("ST-1", app.Do("tab Details"));
            Assert.Contains("Wear ear protection", app.Do("tab Description"));
            app.Do("back");

            var page = app.Do("tap Compressor 3 oil check");
            Assert.Contains("Discharge pressure | CP-3 - Compressor 3 | 1 of 4", page);
            Assert.Contains("Documents", page);
            app.Do("back");

            // The same checksheet opened in tabbed mode shows a flyout and a carousel, and no
            // "(off)" marker means no field is locked.
            SinglePageOff(app);
            page = app.Do("tap Pump round");
            Assert.Contains("-- flyout --", page);
            Assert.Contains("carousel 1/4", page);
            Assert.Contains("[Notes]", page);
            Assert.DoesNotContain("(off)", page);
            Assert.Empty(app.Screen.Errors);
        }

        [Fact]
        public void Readings_follow_the_selection_derive_their_state_are_found_by_search_and_are_kept_when_reopened()
        {
            using var app = Open("Pump round");
            var page = app.Do("item 2");
            Assert.Contains("carousel 2/4", page);
            Assert.Contains(" Leak", page);
            // The fixed-during-inspection detail stays absent until "Default to normal" is tapped
            // further down.
            Assert.DoesNotContain(R.IndicatorDetailFixedDuringInspection, page);

            app.Do("swipe right");
            // 200 raises the limit warning, and 80 clears it and derives the state "Warm".
            Assert.Contains(R.LimitExceededWarning, Type(app, "200"));
            page = Type(app, "80");
            Assert.DoesNotContain(R.LimitExceededWarning, page);
            Assert.DoesNotContain("<icon f057>", page); // the emptied banner goes with its close icon
            Assert.Contains("Warm", page);
            Assert.Contains("switch: on", app.Do($"toggle {app.Number("switch:")}"));

            app.Do("swipe left");
            app.Do("swipe left");
            // A value of 1000 asks for a lower-reading reason, so that reading is not complete
            // yet. Progress reads 25% from the first reading only and reaches 50% once the
            // roll-over reason is picked.
            page = Type(app, "1000");
            Assert.Contains("picker [] = " + R.LowerReadingReasonNotSpecified, page);
            Assert.Contains("progress 25%", page);
            Assert.Contains("progress 50%", app.Do($"pick {app.Number("picker [] = ")} {R.LowerReadingReasonMeterRollOver}"));
            app.Do("back");
            Assert.Contains("Run hours | M-12", app.Do($"type {app.Number("[Search readings]")} M-12"));
            // Typing an empty search clears the filter before the list is used again.
            app.Do($"type {app.Number("[Search readings]")} ");

            page = app.Do("tap Default to normal");
            // Default to normal gives the Leak reading a value; \S requires a non-blank character
            // after the last bar.
            Assert.Matches(@"#2 Leak \| P-12 - Cooling pump \| 2 of 4 \| \S", page);
            Assert.Contains(R.IndicatorDetailFixedDuringInspection, app.Do("item 2"));
            app.Do("back");
            app.Do("back");

            // Reopening shows the value and switch state kept from before.
            app.Do("tap Pump round");
            page = app.Do("item 1");
            Assert.Contains("[Reading] = 80", page);
            Assert.Contains("switch: on", page);
        }

        [Fact]
        public void The_tabbed_detail_follows_the_list_and_a_swipe_moves_the_list()
        {
            using var app = Open("Pump round", tabbed: true);
            var page = app.Do("item 3");
            Assert.Contains("carousel 3/4", page);
            Assert.Contains("#3* Run hours", page);
            // In tabbed mode a swipe on the detail also moves the list selection, here from row 3
            // to row 4.
            page = app.Do("swipe left");
            Assert.Contains("#4* Motor vibration", page);
            app.Do("item 1");
            // 95 derives "Hot", while 80 derived "Warm" in the earlier test.
            Type(app, "95");
            app.Do("back");

            app.Do("tap Pump round");
            Assert.Contains("[Reading] = 95", app.Page);
            Assert.Contains("Hot", app.Page);
        }

        [Fact]
        public void Route_compliance_locks_readings_until_their_asset_or_indicator_code_is_read()
        {
            // Bob's PC carries the scan-to-read variant, whose readings and notes stay locked
            // until a matching code is read.
            using var app = Open("Pump round (scan to read)", "bob", "Route tablet 2");
            var page = app.Do("item 1");
            Assert.DoesNotContain("[Reading]", page);
            Assert.Contains("[Notes](off)", page);

            // An unknown code gives the barcode error formatted with that code, and it has to be
            // dismissed with OK.
            page = app.Do("scan XYZ");
            Assert.Contains(string.Format(CultureInfo.InvariantCulture, C.IndicatorReadingBarcodeErrorMessage, "XYZ"), page);
            app.Do("tap OK");
            page = app.Do("scan P12");
            Assert.Contains("[Reading]", page);
            Assert.DoesNotContain("<Scan barcode>", page);
            Assert.DoesNotContain("(off)", page);
            Assert.Contains("picker [Reading]", app.Do("swipe left"));

            // The next reading stays locked after the first is unlocked; this one opens through an
            // NFC tag read from the Scan NFC page.
            Assert.DoesNotContain("[Reading]", app.Do("swipe left"));
            app.Do("tap Scan NFC");
            Assert.Contains("[Reading]", app.Do("nfc M12"));
            app.Do("back");

            // Back on the list, a code that matches no reading gives the checksheet barcode error.
            // M12 filters the list to M-12 readings, and the close icon clears that filter.
            page = app.Do("scan C1");
            Assert.Contains(R.ChecksheetBarcodeErrorMessage, page);
            app.Do("tap OK");
            page = app.Do("scan M12");
            Assert.Contains("Run hours", page);
            Assert.DoesNotContain("Bearing temp", page);
            Assert.Contains("Bearing temp", app.Do($"tap {app.Number("icon f057")}"));
        }

        [Fact]
        public void An_added_reading_needs_asset_indicator_and_value_and_joins_the_checksheet()
        {
            using var app = Open("Pump round");
            // The add form lists the checksheet's assets in its asset picker.
            Assert.Contains("(C-1 - Cooling system / CP-3 - Compressor 3 / M-12 - Pump motor / P-12 - Cooling pump)", app.Do("tap Add reading"));
            // OK is refused while anything is missing: first with nothing picked, then with asset
            // and indicator but no value.
            Assert.Contains(R.AddIndicatorReadingMissingFieldError, app.Do("tap OK"));
            app.Do($"pick {app.Number("picker []")} P-12 - Cooling pump");
            app.Do("sleep"); // appearing again lists each asset once and keeps the pick
            Assert.Contains("= P-12 - Cooling pump   (C-1 - Cooling system / CP-3 - Compressor 3 / M-12 - Pump motor / P-12 - Cooling pump)", app.Do("resume"));
            app.Do($"pick {app.Number("(Bearing temp / Leak)")} Bearing temp");
            Assert.Contains(R.AddIndicatorReadingMissingFieldError, app.Do("tap OK"));

            Type(app, "60");
            var page = app.Do("tap OK");
            // The new reading becomes 5 of 5, and progress is 20% because only 1 of the 5 readings
            // has a value.
            Assert.Contains("#5* Bearing temp | P-12 - Cooling pump | 5 of 5", page);
            Assert.Contains("progress 20%", page);

            // A reading added while item 2 is selected still goes to the end, as 6 of 6.
            app.Do("item 2");
            app.Do("tap Add reading");
            app.Do($"pick {app.Number("picker []")} M-12 - Pump motor");
            app.Do($"pick {app.Number("(Run hours)")} Run hours");
            Type(app, "1300");
            page = app.Do("tap OK");
            Assert.Contains("carousel 6/6", page);
            Assert.Contains("[Reading] = 1300", page);
            // The added reading brings along the instructions of its indicator.
            Assert.Contains("Read the hour meter on the motor terminal box.", app.Do("tap Instructions"));
        }

        [Fact]
        public void An_unavailable_asset_counts_its_empty_readings_complete_until_made_available()
        {
            using var app = Open("Pump round");
            app.Do("item 1");
            Type(app, "40");
            // The choice applies unavailability to every indicator of the asset, not only this
            // one.
            app.Do($"tap {C.IndicatorMarkUnavailable}");
            app.Do($"pick {app.Number("This indicator only")} {R.AppliesToAllIndicatorsForThisAsset}");
            var page = app.Do("tap OK");
            Assert.Contains("[Reading] = 40", page);
            Assert.DoesNotContain(R.AssetUnavailableMessage, page);

            // The filled reading keeps its value without the banner. The next card shows the
            // unavailable message, and progress goes from 25% to 50% as an empty reading is now
            // counted complete.
            page = app.Do("swipe left");
            Assert.Contains(R.AssetUnavailableMessage, page);
            Assert.Contains("progress 50%", page);

            // Making the asset available again brings the reading picker back and drops progress
            // to 25%.
            app.Do($"tap {C.IndicatorMarkAvailable}");
            page = app.Do("tap OK");
            Assert.Contains("picker [Reading]", page);
            Assert.Contains("progress 25%", page);
        }

        [Fact]
        public void A_mandatory_note_completes_its_reading_and_notes_are_kept()
        {
            using var app = Open("Pump round");
            app.Do("item 2");
            // Picking Seeping makes a note mandatory, so the reading counts as incomplete and
            // progress stays at 0%.
            var page = app.Do($"pick {app.Number("picker [Reading]")} Seeping");
            Assert.Contains(R.IndicatorNotesMandatory, page);
            Assert.Contains("progress 0%", page);

            // Go opens the notes page, and saving a note completes the reading, giving 25%.
            Assert.Contains("=== Notes ===", app.Do($"tap {R.Go}"));
            app.Do($"type {app.Number("[]")} Drip at the seal");
            Assert.Contains("progress 25%", app.Do("tap Save"));
            app.Do("back");
            app.Do("back");

            app.Do("tap Pump round");
            app.Do("item 2");
            Assert.Contains("Drip at the seal", app.Do("tap Notes"));
        }

        [Fact]
        public void Instructions_open_as_text_and_formatted_from_the_card_and_from_tabbed_list_rows()
        {
            using var app = Open("Pump round");
            app.Do("item 1");
            Assert.Contains("Measure on the drive-end bearing housing.", app.Do("tap Instructions"));
            app.Do("back");
            Assert.Contains("web: Measure on the drive-end bearing housing.", app.Do("tap Formatted instructions"));
            app.Do("back");
            app.Do("back");
            app.Do("back");

            SinglePageOff(app);
            app.Do("tap Pump round");
            // Takes the tabbed-list row for Bearing temp and collects the number in front of each
            // info icon. The first opens plain instructions and the second opens the formatted web
            // view.
            var buttons = Regex.Matches(app.Page.Split('\n').First(l => l.Contains("Bearing temp")), @"(\d+) <icon f05a>");
            Assert.Contains("=== Instructions ===", app.Do($"tap {buttons[0].Groups[1]}"));
            app.Do("back");
            var page = app.Do($"tap {buttons[1].Groups[1]}");
            Assert.Contains("web: Measure on the drive-end bearing housing.", page);
            Assert.Empty(app.Screen.Errors);
        }

        [Fact]
        public void Previous_readings_list_newest_first_and_switch_to_a_chart()
        {
            using var app = Open("Pump round");
            app.Do("item 1");
            var page = app.Do($"tap {R.PreviousReadings}");
            // newest > 0 also proves that the entry is present. The order 74, then 62, then 55
            // confirms newest first, and the page is the failure message.
            var newest = page.IndexOf("#1 74 DEG_C", StringComparison.Ordinal);
            Assert.True(newest > 0 && newest < page.IndexOf("#2 62 DEG_C", StringComparison.Ordinal)
                && page.IndexOf("#2 62 DEG_C", StringComparison.Ordinal) < page.IndexOf("#3 55 DEG_C", StringComparison.Ordinal), page);

            // The chart icon swaps the list for a ChartView, so the values leave the page text.
            page = app.Do($"tap {app.Number("<icon f643>")}");
            Assert.Contains("[ChartView]", page);
            Assert.DoesNotContain("74 DEG_C", page);
        }

        [Fact]
        public void Clearing_asks_when_readings_exist_drops_a_local_checksheet_and_resets_a_downloaded_one()
        {
            using var app = Open("Pump round");
            // With no readings entered, clearing skips the question and returns straight to the
            // PC's activity list.
            Assert.Contains("=== Route tablet 1 ===", app.Do("tap Clear checksheet"));
            app.Do("tap Pump round");
            app.Do("item 1");
            Type(app, "40");
            app.Do("back");
            Assert.Contains(R.ClearChecksheetMessage, app.Do("tap Clear checksheet"));
            // No keeps the entered reading at 25%, while Yes resets the checksheet to 0% and
            // empties the value.
            Assert.Contains("progress 25%", app.Do($"tap {R.ClearChecksheetNo}"));
            app.Do("tap Clear checksheet");
            Assert.Matches(@"Pump round \| 0%", app.Do($"tap {R.ClearChecksheetYes}"));
            // Joins both pages so that one assertion covers the list and the first card.
            Assert.DoesNotContain("[Reading] = 40", app.Do("tap Pump round") + app.Do("item 1"));
            app.Do("back");
            app.Do("back");

            // The second checksheet is cleared after one reading and reopens at 0% with an empty
            // first reading.
            app.Do("tap Compressor 3 oil check");
            app.Do("item 1");
            Type(app, "5");
            app.Do("back");
            app.Do("tap Clear checksheet");
            app.Do($"tap {R.ClearChecksheetYes}");
            app.Do("tap Compressor 3 oil check");
            Assert.Contains("progress 0%", app.Page);
            // Adding "\n" lets the empty-value match succeed even when "[Reading] = " ends the
            // page.
            Assert.Contains("[Reading] = \n", app.Do("item 1") + "\n");
        }
    }
}
