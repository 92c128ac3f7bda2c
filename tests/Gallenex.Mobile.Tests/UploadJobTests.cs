/*
 * Tests that drive the app on the text device screen, using RunningApp's commands (tap, type,
 * item, pick, toggle, back, offline, online), and then read the in-process server's Store to check
 * what an upload, a partial upload, a background upload or a work-request change left there. Each
 * test builds a Phone, which starts and signs in a fresh app, dismisses the first prompt and opens
 * the activity list. The helpers find an element's number from the page as last printed, so each
 * lookup must follow the command that printed the screen it reads. RunningApp sets a process-wide
 * device-folder variable, and the "Device screen" collection keeps these tests from running in
 * parallel with others in that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Server;
using Xunit;
using R = Gallenex.Mobile.Inspections.Resources;

namespace Gallenex.Mobile.Tests
{
    /// <summary>
    /// J14 work requests, J16 upload one checksheet (full for both kinds, partial, background), J17 upload several and
    /// the upload side of J18, driven on the device screen against the stand-in server.
    /// </summary>
    [Collection("Device screen")]
    public class UploadJobTests
    {
        /// <summary>
        /// Route is the activity that the Pump round checksheet is collected for, and WorkOrder is
        /// the Compressor 3 oil check activity; tests pass them to Activity and Completed and match
        /// them against CollectedForDataCollectionSet.
        /// </summary>
        const string Route = "60000000-0000-0000-0000-000000000001", WorkOrder = "60000000-0000-0000-0000-000000000002";
        /// <summary>
        /// Id of the reading record that receives the Discharge pressure value on the Compressor 3
        /// oil check.
        /// </summary>
        const string Pressure = "62000000-0000-0000-0000-000000000001";

        /// <summary>The app on a fresh device, showing Ann's activity list on Route tablet 1.</summary>
        sealed class Phone : IDisposable
        {
            /// <summary>
            /// editData is passed through so the seed JSON is changed before the server starts;
            /// "tap Close" dismisses the first prompt and "item 1" opens the first listed element,
            /// which every test expects to be the activity list.
            /// </summary>
            public Phone(Action<Dictionary<string, JsonNode>> editData = null)
            {
                App = new RunningApp(editData: editData);
                App.Do("tap Close");
                App.Do("item 1");
            }

            public RunningApp App { get; }

            /// <summary>
            /// Each test holds the Phone in a using declaration, so the server is stopped and the
            /// temp folders are deleted even when an assertion throws.
            /// </summary>
            public void Dispose() => App.Dispose();
        }

        /// <summary>
        /// The " |" suffix matches only a list row, where the title is followed by a column
        /// separator, and not a "=== title ===" heading. For example, the row "  #3 Pump round | …"
        /// gives Number "3" and the command "item 3".
        /// </summary>
        static string Open(RunningApp app, string activity) => app.Do($"item {app.Number(activity + " |")}");

        /// <summary>Opens the reading card, types the value (or picks the state) and returns to the checksheet.</summary>
        static void Enter(RunningApp app, string reading, string value, bool state = false)
        {
            // The checksheet must be showing when this is called. The final "back" returns to it,
            // so calls can be chained for one sheet.
            app.Do($"item {app.Number(reading)}");
            app.Do(state ? $"pick {app.Number("picker [Reading]")} {value}" : $"type {app.Number("[Reading]")} {value}");
            app.Do("back");
        }

        static JsonObject Activity(RunningApp app, string id) => app.Data.Get("DataCollectionSets", id);

        /// <summary>
        /// The JsonObject indexer yields null both when CompletedOn is missing and when it is JSON
        /// null, so either case counts as not completed.
        /// </summary>
        static bool Completed(RunningApp app, string id) => Activity(app, id)["CompletedOn"] != null;

        /// <summary>
        /// Readings that point at the given id through PreviousReadingOn and carry a SourceReading;
        /// the tests treat these records as that indicator's history.
        /// </summary>
        static JsonObject[] History(RunningApp app, string indicator) =>
            app.Data.All("IndicatorReadings").Where(r => Store.Id(r["PreviousReadingOn"]) == indicator && r["SourceReading"] != null).ToArray();

        /// <summary>
        /// Formats the success banner for count activities, for example Success(2) after uploading
        /// two at once.
        /// </summary>
        static string Success(int count) => string.Format(R.UploadChecksheetSuccess, count);

        [Fact]
        public void J14_a_new_work_request_goes_up_with_the_checksheets_next_full_upload_only()
        {
            using var phone = new Phone();
            var app = phone.App;
            Open(app, "Compressor 3 oil check");
            Assert.Contains("Oil leak at compressor 3 inlet | CP-3 - Compressor 3 | Bob Jones", app.Do("tab Work requests"));
            Assert.Contains("=== " + R.WorkRequestPageTitle + " ===", app.Do("tap Work request"));
            app.Do($"type {app.Number("[Enter a title]")} Noisy fan");
            app.Do($"type {app.Number("[Enter a description]")} The fan bearing rattles.");
            Assert.Contains("Noisy fan | CP-3 - Compressor 3 | Ann Smith", app.Do("tap OK"));

            // A partial upload of the checksheet succeeds, but the new request stays on the device
            // until a full upload.
            app.Do("tap Partial upload");
            Assert.Contains(Success(1), app.Do("tap Yes"));
            Assert.DoesNotContain(app.Data.All("WorkRequests"), w => Store.Str(w["Title"]) == "Noisy fan");

            Open(app, "Compressor 3 oil check");
            Enter(app, "Discharge pressure", "9");
            Enter(app, "Oil condition", "Clean", state: true);
            app.Do("tap Upload");
            Assert.Contains(Success(1), app.Do("tap Yes"));
            // Single requires exactly one matching record, so the request was sent once and not
            // again after the partial upload.
            var request = Assert.Single(app.Data.All("WorkRequests"), w => Store.Str(w["Title"]) == "Noisy fan");
            Assert.Equal("The fan bearing rattles.", Store.Str(request["LongDescription"]));
            Assert.Equal("12000000-0000-0000-0000-000000000001", Store.Id(request["Requester"]));
            Assert.Equal("30000000-0000-0000-0000-000000000004", Store.Id(request["AssetToWorkOn"]));
            // The screen recorded no errors during the whole run.
            Assert.Empty(app.Screen.Errors);
        }

        [Fact]
        public void J14_the_request_page_wants_title_and_description_a_title_before_a_photo_and_confirms_a_delete()
        {
            using var phone = new Phone();
            var app = phone.App;
            Open(app, "Compressor 3 oil check");
            app.Do("tab Work requests");
            app.Do("tap Work request");
            // The camera icon is tapped before a title is typed, which brings up the
            // title-required message.
            Assert.Contains(R.WorkRequestPhotoRequestTitleNull, app.Do($"tap {app.Number("<icon f030>")}"));
            app.Do($"type {app.Number("[Enter a title]")} Noisy fan");
            // A title without a description is refused on OK.
            Assert.Contains(R.WorkRequestNoTitleOrDescriptionError, app.Do("tap OK"));
            app.Do($"type {app.Number("[Enter a description]")} The fan bearing rattles.");
            app.Do("tap OK");

            Assert.Contains("=== " + R.WorkRequestExisting + " ===", app.Do($"item {app.Number("Noisy fan")}"));
            // Delete first asks for confirmation; "No" followed by "Cancel" must leave the request
            // in the list.
            Assert.Contains(R.DeleteWorkRequestMessage, app.Do("tap Delete"));
            app.Do("tap No");
            Assert.Contains("Noisy fan", app.Do("tap Cancel"));
            app.Do($"item {app.Number("Noisy fan")}");
            app.Do("tap Delete");
            // Confirming the delete removes only the new request, and the downloaded one stays.
            var list = app.Do("tap Yes");
            Assert.DoesNotContain("Noisy fan", list);
            Assert.Contains("Oil leak at compressor 3 inlet", list);
        }

        [Fact]
        public void J14_a_request_on_a_site_without_work_requests_is_deleted()
        {
            // Turns off SupportsWorkRequest on the first seed site before the server starts;
            // deleting a request there must still work and must not raise screen errors.
            using var phone = new Phone(d => d["service"]["Sites"][0]["SupportsWorkRequest"] = false);
            var app = phone.App;
            Open(app, "Compressor 3 oil check");
            app.Do("tab Work requests");
            app.Do("tap Work request");
            app.Do($"type {app.Number("[Enter a title]")} Noisy fan");
            app.Do($"type {app.Number("[Enter a description]")} The fan bearing rattles.");
            app.Do("tap OK");
            app.Do($"item {app.Number("Noisy fan")}");
            app.Do("tap Delete");
            Assert.DoesNotContain("Noisy fan", app.Do("tap Yes"));
            Assert.Empty(app.Screen.Errors);
        }

        [Fact]
        public void J14_a_new_request_goes_on_the_asset_picked_for_it()
        {
            // Changes the parent asset of the seventh plant indicator in the seed; the test then
            // expects the picker to offer C-1 - Cooling system and the saved request to show that
            // asset.
            using var phone = new Phone(d => d["plant"]["Indicators"][6]["ParentAsset"]["UniversalID"] = "30000000-0000-0000-0000-000000000003");
            var app = phone.App;
            Open(app, "Compressor 3 oil check");
            app.Do("tab Work requests");
            app.Do("tap Work request");
            app.Do($"pick {app.Number("picker")} C-1 - Cooling system");
            app.Do($"type {app.Number("[Enter a title]")} Noisy fan");
            app.Do($"type {app.Number("[Enter a description]")} The fan bearing rattles.");
            Assert.Contains("Noisy fan | C-1 - Cooling system | Ann Smith", app.Do("tap OK"));
        }

        [Fact]
        public void J16_a_locally_built_route_checksheet_goes_up_as_a_mobile_activity_with_its_photo()
        {
            using var phone = new Phone();
            var app = phone.App;
            Open(app, "Pump round");
            // The photo is taken while the reading card is open, which Enter cannot do, so these
            // steps are written out.
            app.Do($"item {app.Number("Bearing temp")}");
            app.Do($"type {app.Number("[Reading]")} 60");
            app.Do("tap Take photo");
            app.Do("back");
            Enter(app, "Run hours", "1300");
            Enter(app, "Leak", "Oil spray", state: true); // a fluid sample state: no sample asked on a sheet built on the device
            // Not every reading is filled in, so the incomplete prompt appears first, and "Yes"
            // goes ahead with the upload.
            Assert.Contains(R.UploadChecksheetIncompleteMessage, app.Do("tap Upload"));
            Assert.Contains(Success(1), app.Do("tap Yes"));

            var sheet = Assert.Single(app.Data.All("CheckSheets"), c => Store.Id(c["CollectedForDataCollectionSet"]) == Route);
            Assert.NotNull(sheet["ProcessedOn"]);
            // The reading is found by its checksheet id and its value of 60, and the single stored
            // image must point at it.
            var reading = Assert.Single(app.Data.All("IndicatorReadings"), r => Store.Id(r["CollectedOnChecksheet"]) == Store.Id(sheet) && Store.Num(r["ValueCollected"]) == 60);
            var photo = Assert.Single(app.Data.All("Images"));
            Assert.Equal(Store.Id(reading), Store.Id(photo["ForIndicatorReading"]));
            Assert.NotEmpty(Store.Str(photo["Photo"]));
            Assert.Contains(History(app, "40000000-0000-0000-0000-000000000001"), h => Store.Num(h["ValueCollected"]) == 60);
            Assert.Contains(History(app, "40000000-0000-0000-0000-000000000002"), h => Store.Num(h["ValueCollected"]) == 1300);
            Assert.True(Completed(app, Route));
        }

        [Fact]
        public void J16_a_downloaded_work_order_goes_up_as_transactions_becomes_history_and_leaves_the_list()
        {
            using var phone = new Phone();
            var app = phone.App;
            Open(app, "Compressor 3 oil check");
            Enter(app, "Discharge pressure", "9");
            Enter(app, "Oil condition", "Clean", state: true);
            app.Do("tap Upload");
            // After a full upload the banner shows and the activity leaves the list.
            var list = app.Do("tap Yes");
            Assert.Contains(Success(1), list);
            Assert.DoesNotContain("Compressor 3 oil check", list);

            Assert.Equal(9, Store.Num(app.Data.Get("IndicatorReadings", Pressure)["ValueCollected"]));
            Assert.Contains(History(app, "40000000-0000-0000-0000-000000000005"), h => Store.Num(h["ValueCollected"]) == 9);
            Assert.Contains(History(app, "40000000-0000-0000-0000-000000000006"), h => Store.Id(h["CurrentState"]) == "41000000-0000-0000-0000-000000000011");
            var activity = Activity(app, WorkOrder);
            Assert.Equal(1, Store.Num(activity["TimesUploaded"]));
            Assert.Equal(40, Store.Num(activity["Status"]));
            Assert.True(Completed(app, WorkOrder));
        }

        [Fact]
        public void J16_a_full_upload_needs_a_connection_valid_readings_in_order_a_confirmation_and_the_minimum()
        {
            using var phone = new Phone();
            var app = phone.App;
            Open(app, "Compressor 3 oil check");
            // While offline, Upload shows the no-connection alert; after OK the screen goes back
            // online for the rest of the test.
            app.Do("offline");
            Assert.Contains(R.UploadChecksheetNoConnection, app.Do("tap Upload"));
            app.Do("tap OK");
            app.Do("online");

            // 20 for Discharge pressure trips the limit warning card, which names the reading;
            // "back" leaves the card.
            Enter(app, "Discharge pressure", "20");
            Enter(app, "Compressor hours", "8001");
            var card = app.Do("tap Upload");
            Assert.Contains(R.LimitExceededWarning, card);
            Assert.Contains("Discharge pressure", card);
            app.Do("back");
            // With pressure fixed, 8001 for Compressor hours is rejected as a lower reading
            // without a reason, and 8100 passes, so the next prompt is only the incomplete
            // message.
            Enter(app, "Discharge pressure", "9");
            card = app.Do("tap Upload");
            Assert.Contains(R.IndicatorReadingReasonForLowerReadingIsInvalidError, card);
            Assert.Contains("Compressor hours", card);
            app.Do("back");
            Enter(app, "Compressor hours", "8100");
            Assert.Contains(R.UploadChecksheetIncompleteMessage, app.Do("tap Upload"));
            // "No" at the incomplete prompt cancels the upload, keeps the checksheet open and
            // completes nothing.
            Assert.Contains("=== Compressor 3 oil check ===", app.Do("tap No"));
            Assert.False(Completed(app, WorkOrder));
            app.Do($"item {app.Number("Compressor vibration")}"); // points entered, then marked unavailable: it counts once
            // Expands the Inlet point, types a value, marks the reading unavailable, sets its
            // switch and confirms, and the sheet must still count as incomplete.
            app.Do($"tap {MediaJobTests.In(app, "Inlet", "<icon f078>")}");
            app.Do($"type {MediaJobTests.In(app, "Inlet", "[Reading]")} 2");
            app.Do($"tap {Gallenex.Mobile.Core.Resources.IndicatorMarkUnavailable}");
            app.Do($"toggle {app.Number("switch:")}");
            app.Do("tap OK");
            app.Do("back");
            Assert.Contains(R.UploadChecksheetIncompleteMessage, app.Do("tap Upload"));
            app.Do("tap No");

            app.Do("back");
            Open(app, "Pump round");
            Enter(app, "Bearing temp", "60");
            app.Do("tap Upload");
            // With only one Pump round reading, the minimum-percentage alert is shown with the
            // values 25 and 50, and nothing reaches the server.
            Assert.Contains(string.Format(R.UploadChecksheetMinimumPercentageNotMet, 25, 50), app.Do("tap Yes"));
            Assert.Contains("=== Pump round ===", app.Do("tap OK"));
            Assert.DoesNotContain(app.Data.All("CheckSheets"), c => Store.Id(c["CollectedForDataCollectionSet"]) == Route);
        }

        [Fact]
        public void J16_a_partial_upload_sends_the_readings_so_far_and_keeps_the_work_order_open()
        {
            using var phone = new Phone();
            var app = phone.App;
            Open(app, "Compressor 3 oil check");
            Enter(app, "Discharge pressure", "9");
            // A partial upload asks its own confirmation; afterwards the activity stays in the
            // list, the value is stored, no history is made and the work order stays open.
            Assert.Contains(R.UploadPartialChecksheetMessage, app.Do("tap Partial upload"));
            var list = app.Do("tap Yes");
            Assert.Contains(Success(1), list);
            Assert.Contains("Compressor 3 oil check", list);

            Assert.Equal(9, Store.Num(app.Data.Get("IndicatorReadings", Pressure)["ValueCollected"]));
            Assert.Empty(History(app, "40000000-0000-0000-0000-000000000005"));
            Assert.False(Completed(app, WorkOrder));
        }

        [Fact]
        public void J16_leaving_a_downloaded_checksheet_uploads_in_the_background_once_per_quarter_hour()
        {
            using var phone = new Phone();
            var app = phone.App;
            // Pressure is entered while offline and Oil condition after going online; "back" from
            // the sheet then starts the background upload.
            app.Do("offline");
            Open(app, "Compressor 3 oil check");
            Enter(app, "Discharge pressure", "9");
            app.Do("online");
            Enter(app, "Oil condition", "Clean", state: true);
            app.Do("back");

            Assert.Equal(9, Store.Num(app.Data.Get("IndicatorReadings", Pressure)["ValueCollected"]));
            // Exactly one upload group is stored, the second reading record has no CurrentState,
            // and the work order is not completed, so leaving the sheet sends readings without
            // finishing the activity.
            Assert.Single(app.Data.All("UploadGroups"));
            Assert.Null(app.Data.Get("IndicatorReadings", "62000000-0000-0000-0000-000000000002")["CurrentState"]);
            Assert.False(Completed(app, WorkOrder));
        }

        [Fact]
        public void J17_several_activities_go_up_from_the_list_with_one_success_banner()
        {
            using var phone = new Phone();
            var app = phone.App;
            Open(app, "Pump round");
            Enter(app, "Bearing temp", "60");
            Enter(app, "Run hours", "1300");
            Enter(app, "Leak", "Oil spray", state: true);
            app.Do("back");
            Open(app, "Compressor 3 oil check");
            Enter(app, "Discharge pressure", "9");
            app.Do("back");

            // Upload on the list opens the select-activities page; each Toggle flips one row's
            // switch, and OK sends both behind a single banner.
            app.Do("tap Upload");
            Toggle(app, "Pump round");
            Toggle(app, "Compressor 3 oil check");
            var list = app.Do("tap OK");
            Assert.Contains(Success(2), list);
            Assert.DoesNotContain("Compressor 3 oil check", list);
            Assert.True(Completed(app, Route));
            Assert.True(Completed(app, WorkOrder));
        }

        [Fact]
        public void J17_an_activity_below_its_minimum_is_skipped_with_an_alert_and_an_invalid_one_opens_its_checksheet()
        {
            using var phone = new Phone();
            var app = phone.App;
            // Nothing has been entered: the alert reports that one activity was below its minimum,
            // OK returns to the page, and only the work order ends up completed.
            app.Do("tap Upload");
            Toggle(app, "Pump round");
            Toggle(app, "Compressor 3 oil check");
            Assert.Contains(R.UploadChecksheetAtLeastOneMinimumPercentageNotMet, app.Do("tap OK"));
            Assert.Contains("Pump round", app.Do("tap OK"));
            Assert.True(Completed(app, WorkOrder));
            Assert.False(Completed(app, Route));

            // Cancel leaves the select-activities page before Pump round is filled in.
            app.Do("tap Cancel");
            Open(app, "Pump round");
            Enter(app, "Bearing temp", "60");
            // The Seeping state needs notes, so uploading from the list opens the card naming
            // Leak, and "back" lands on the Pump round checksheet.
            Enter(app, "Leak", "Seeping", state: true);
            app.Do("back");
            app.Do("tap Upload");
            Toggle(app, "Pump round");
            var card = app.Do("tap OK");
            Assert.Contains(R.IndicatorNotesMandatory, card);
            Assert.Contains("Leak", card);
            Assert.Contains("=== Pump round ===", app.Do("back"));
            Assert.False(Completed(app, Route));
        }

        [Fact]
        public void J17_an_activity_of_an_unsupported_kind_fails_the_upload_of_several()
        {
            // Appends a Stock count activity to the seed's DataCollectionSets, with a
            // SourceDocumentType that the upload of several rejects, as the assertions show.
            using var phone = new Phone(d => d["work"]["DataCollectionSets"].AsArray().Add(JsonNode.Parse(
                "{\"UniversalID\": \"60000000-0000-0000-0000-000000000009\", \"Title\": \"Stock count\", \"Type\": 10, \"Status\": 15, \"SourceDocumentType\": 50, \"PercentComplete\": 0, "
                + "\"AssignedEmployee\": {\"UniversalID\": \"12000000-0000-0000-0000-000000000001\"}, \"AssignedComputer\": {\"UniversalID\": \"20000000-0000-0000-0000-000000000001\"}}")));
            var app = phone.App;
            app.Do("tap Upload");
            Toggle(app, "Stock count");
            Toggle(app, "Compressor 3 oil check");
            var page = app.Do("tap OK");
            // The error is shown and the two-activity banner is not, yet the supported work order
            // in the same batch is still completed.
            Assert.Contains(R.InvalidSourceTypeDocument, page);
            Assert.DoesNotContain(Success(2), page);
            Assert.True(Completed(app, WorkOrder));
        }

        [Fact]
        public void J18_a_cleared_downloaded_checksheet_sends_nothing()
        {
            using var phone = new Phone();
            var app = phone.App;
            // Offline, a reading is entered and then the sheet is cleared; reopening and leaving
            // it once online runs the background upload on an empty sheet.
            app.Do("offline");
            Open(app, "Compressor 3 oil check");
            Enter(app, "Discharge pressure", "9");
            Assert.Contains(R.ClearChecksheetMessage, app.Do("tap Clear checksheet"));
            app.Do("tap Yes");
            app.Do("online");
            Open(app, "Compressor 3 oil check");
            app.Do("back");

            // The single upload group carries zero transactions, and the pressure reading on the
            // server has no value.
            Assert.Equal(0, Store.Num(Assert.Single(app.Data.All("UploadGroups"))["Transactions"]));
            Assert.Null(app.Data.Get("IndicatorReadings", Pressure)["ValueCollected"]);
        }

        /// <summary>Flips the switch on the row of <paramref name="activity"/> on the select-activities page.</summary>
        static void Toggle(RunningApp app, string activity) =>
            app.Do("toggle " + Regex.Match(app.Page.Split('\n').First(l => l.Contains(activity + " |")), @"(\d+) switch").Groups[1].Value);
    }
}
