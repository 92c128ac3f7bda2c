/*
 * Drives the app through the device screen with text commands (tap, type, toggle, pick, back,
 * scan, offline, sleep…) and checks the rendered text each command returns against resource
 * strings and seeded data. Each test opens a RunningApp, signed in unless told otherwise and
 * sometimes with its seed data edited first, and disposes it at the end. Relaunch stops a screen
 * and starts a new MainActivity on the same device folder, so anything the app stored on disk
 * carries over to the next launch. Line, No and Heart locate an element by the number the screen
 * prints before it, and that number is then passed back in a command. Counts of
 * SynchronizationHistories rows tell whether a refresh synchronised.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android;
using Android.Content;
using FreshMvvm;
using Gallenex.Mobile.Core.Database;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Inspections.Droid;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using SQLite;
using Xunit;
using Core = Gallenex.Mobile.Core;
using Res = Gallenex.Mobile.Inspections.Resources;

namespace Gallenex.Mobile.Tests
{
    /// <summary>
    /// J02 mobile PCs, J03 activity list, J22 settings, J23 release notes, J24 About, L2–L5 lifecycle, A2 back, and J01's
    /// session end and unsent-data warning, driven on the device screen against the stand-in server.
    /// </summary>
    [Collection("Device screen")]
    public sealed class ActivityListJobTests
    {
        /// <summary>
        /// Universal IDs of the two mobile PCs in the seeded data; Pc2 is Route tablet 2. A deep
        /// link naming an ID the data lacks makes the app fall back to a list.
        /// </summary>
        const string Pc1 = "20000000-0000-0000-0000-000000000001", Pc2 = "20000000-0000-0000-0000-000000000002";
        /// <summary>
        /// Activity IDs for deep links: a checksheet link with Pc1 and WorkOrderActivity opens
        /// Compressor 3 oil check, and ScanRound is used with Pc2.
        /// </summary>
        const string WorkOrderActivity = "60000000-0000-0000-0000-000000000002", ScanRound = "60000000-0000-0000-0000-000000000003";

        [Fact]
        public void J02_pcs_empty_offline_then_refreshed_searched_favourited_and_picked()
        {
            // Signing in is left to the test so that it can happen while the network is off.
            using var app = new RunningApp(signIn: false);
            // With no network at sign-in, the PC list cannot be downloaded, so the first page
            // shows NoWorkFound.
            app.Do("offline");
            Assert.Contains(Res.NoWorkFound, app.SignIn("ann", "ann123"));
            // Dismisses the release-notes popup that the first launch of a build shows.
            app.Do("tap Close");
            Assert.Contains(string.Format(Core.Resources.AboutUser, "ann"), app.Do("tap About"));
            app.Do("back");
            // Refreshing while still offline keeps the list empty rather than failing.
            Assert.Contains(Res.NoWorkFound, app.Do("tap Refresh"));
            app.Do("online");
            // Once the network is back, the same Refresh downloads the PCs.
            Assert.Contains("Route tablet 1", app.Do("tap Refresh"));

            var search = app.Number("[Search computers]");
            // Reaches through the navigation page to the PC list's page model on the UI thread, to
            // get the collection the list is bound to.
            var shown = app.Screen.OnUiThread(() => ((Inspections.PageModels.ComputerListPageModel)((Xamarin.Forms.NavigationPage)app.Screen.Application.MainPage).CurrentPage.BindingContext).ComputersToShow);
            var offUiThread = false;
            // The flag is ORed, so a single change raised off the UI thread is enough to fail the
            // last assertion.
            shown.CollectionChanged += (s, e) => offUiThread |= Xamarin.Forms.Device.IsInvokeRequired;
            // Neither search term appears in a PC's name, so these checks show that the search
            // matches more than the shown name.
            var found = app.Do($"type {search} bob");
            Assert.DoesNotContain("Route tablet 1", found);
            Assert.Contains("Route tablet 2", found);
            Assert.Contains("Route tablet 1", app.Do($"type {search} plant"));
            // Empty search text restores the full list before the heart is looked up.
            app.Do($"type {search} ");

            var favourite = app.Do($"tap {Heart(app.Page, "Route tablet 2")}");
            Assert.Contains(Res.ItemFavorited, favourite);
            // The favourited PC moves to position 1; the optional asterisk allows for a favourite
            // marker after the number.
            Assert.Matches(@"#1\*? Route tablet 2", favourite);
            Assert.Contains("=== Route tablet 2 ===", app.Do("tap Route tablet 2"));
            Assert.Empty(app.Screen.Errors);
            Assert.False(offUiThread);   // the bound list changes on the UI thread only
        }

        [Fact]
        public void J02_J03_L4_a_site_without_a_name_and_an_activity_of_a_type_unknown_to_the_app()
        {
            // editData changes the seeded server JSON before the app starts, here to feed it
            // incomplete data.
            using var app = new RunningApp(editData: data =>
            {
                data["service"]["Sites"][0].AsObject().Remove("SiteName");
                // A SourceDocumentType value the app does not know; the activity must still be
                // listed.
                data["work"]["DataCollectionSets"][2]["SourceDocumentType"] = 20;
            });
            app.Do("tap Close");
            var search = app.Number("[Search computers]");
            var found = app.Do($"type {search} bob");
            Assert.DoesNotContain("Route tablet 1", found);
            Assert.Contains("Route tablet 2", found);
            app.Do($"type {search} ");
            Assert.Contains("Pump round (scan to read) |", app.Do("tap Route tablet 2"));
            // Opening a reading of that activity by deep link shows InvalidSourceTypeDocument
            // instead of the page, and back returns to the PC's activities.
            using var indicator = Relaunch(app.Screen, $"gallenex://indicator?computer={Pc2}&activity={ScanRound}&indicator=40000000-0000-0000-0000-000000000001");
            Assert.Contains(Res.InvalidSourceTypeDocument, indicator.LastScreen);
            Assert.Contains("=== Route tablet 2 ===", indicator.Do("back"));
            // Errors from both the first screen and the relaunched one must be empty.
            Assert.Empty(app.Screen.Errors.Concat(indicator.Errors));
        }

        [Fact]
        public void J03_L4_a_pc_without_settings_and_task_readings_without_an_indicator()
        {
            using var app = new RunningApp(editData: data =>
            {
                data["service"]["Settings"].AsArray().RemoveAt(2);   // Route tablet 2's
                // Task readings without IndicatorToRead must not stop the downloads.
                data["work"]["StandardTaskIndicators"][3].AsObject().Remove("IndicatorToRead");
                data["work"]["WorkOrderTaskIndicators"][3].AsObject().Remove("IndicatorToRead");
            });
            app.Do("tap Close");
            Assert.Contains("Compressor 3 oil check | 0% | CS-1001 |", app.Do("tap Route tablet 1"));   // the downloads went through
            Assert.Contains("4 of 4", app.Do("tap Pump round"));
            // A checksheet link for a PC without settings stops at that PC's activity list instead
            // of opening the checksheet.
            using var checksheet = Relaunch(app.Screen, $"gallenex://checksheet?computer={Pc2}&activity={ScanRound}");
            Assert.Contains("=== Route tablet 2 ===", checksheet.LastScreen);
            Assert.Contains(string.Format(Core.Resources.AboutUser, "ann"), checksheet.Do("tap About"));
            checksheet.Do("back");
            // Two backs, the first closing About and the second popping the activity list, reach
            // the PC list.
            Assert.Contains("=== Gallenex Mobile Inspections ===", checksheet.Do("back"));
            Assert.Empty(app.Screen.Errors.Concat(checksheet.Errors));
        }

        [Fact]
        public void J02_remembered_pc_reopens_after_a_new_login_and_J01_logout_warns_only_of_stored_readings()
        {
            using var app = new RunningApp();
            app.Do("tap Close");
            app.Do("tap Route tablet 1");
            // With nothing stored, Log out goes straight to Sign in without a warning.
            Assert.Contains("=== Sign in ===", app.Do("tap Log out"));
            // The PC picked before logging out is remembered, so a new sign-in opens its
            // activities directly.
            Assert.Contains("=== Route tablet 1 ===", app.SignIn("ann", "ann123"));
            app.Do("tap Compressor 3 oil check");
            app.Do("item 1");
            // Taking a photo for item 1 stores a reading locally, which makes the next Log out
            // warn about unsent data.
            app.Do("tap Take photo");
            app.Do("back");
            app.Do("back");
            Assert.Contains($"--- alert: {Core.Resources.LogoutUnsentDataTitle} ---", app.Do("tap Log out"));
            // LogoutCancel keeps the session and the page.
            Assert.Contains("=== Route tablet 1 ===", app.Do($"tap {Core.Resources.LogoutCancel}"));
            app.Do("tap Log out");
            Assert.Contains("=== Sign in ===", app.Do($"tap {Core.Resources.LogoutAnyway}"));
            // LogoutAnyway still keeps the remembered PC for the next sign-in.
            Assert.Contains("=== Route tablet 1 ===", app.SignIn("ann", "ann123"));
        }

        [Fact]
        public void J03_activities_downloaded_then_filtered_favourited_searched_and_refreshed()
        {
            using var app = new RunningApp();
            app.Do("tap Close");
            var list = app.Do("tap Route tablet 1");
            Assert.Contains("Pump round | 0% |", list);
            Assert.Contains("Compressor 3 oil check | 0% | CS-1001 |", list);

            // The same icon button is tapped three times; each tap moves the filter on, from
            // repetitive to one-time and back to all.
            var repetitive = app.Do($"tap {app.Number("<icon f0b0>")}");
            Assert.Contains(Res.RepetitiveChecksheets, repetitive);
            Assert.DoesNotContain("Compressor 3 oil check", repetitive);
            var oneTime = app.Do($"tap {app.Number("<icon f0b0>")}");
            Assert.Contains(Res.OneTimeChecksheets, oneTime);
            Assert.DoesNotContain("Pump round", oneTime);
            var all = app.Do($"tap {app.Number("<icon f0b0>")}");
            Assert.Contains(Res.AllChecksheets, all);
            Assert.Contains("Pump round", all);

            var favourite = app.Do($"tap {Heart(app.Page, "Compressor 3 oil check")}");
            Assert.Contains(Res.ItemFavorited, favourite);
            // The favourited activity moves to position 1.
            Assert.Matches(@"#1\*? Compressor 3 oil check", favourite);

            var search = app.Number("[Search activities]");
            // M-12 matches Pump round, although it is not in the activity's name, so the search
            // also looks beyond the name.
            var byAsset = app.Do($"type {search} M-12");
            Assert.Contains("Pump round", byAsset);
            Assert.DoesNotContain("Compressor 3 oil check", byAsset);
            Assert.Contains(Res.NoWorkFound, app.Do($"type {search} zzz"));
            app.Do($"type {search} ");

            // Counted just before Refresh, so a successful refresh must add exactly one
            // synchronisation row.
            var synchronisations = app.Data.All("SynchronizationHistories").Count;
            Assert.Contains("Compressor 3 oil check | 0% | CS-1001 |", app.Do("tap Refresh"));
            Assert.Equal(synchronisations + 1, app.Data.All("SynchronizationHistories").Count);
            Assert.Empty(app.Screen.Errors);
        }

        [Fact]
        public void J03_barcode_and_nfc_find_activities_a_miss_is_told_and_the_scan_clears()
        {
            using var app = new RunningApp();
            app.Do("tap Close");
            app.Do("tap Route tablet 1");
            // A barcode matching an activity filters the list and shows a notification.
            var scanned = app.Do("scan CP3");
            Assert.Contains(Core.Resources.BarcodeNotificationFiltered, scanned);
            Assert.DoesNotContain("Pump round", scanned);
            Assert.Contains("Compressor 3 oil check", scanned);
            // The clear button is the first <icon f057> element at or after the notification's
            // line; tapping it removes the filter.
            var cleared = app.Do($"tap {No(scanned, "<icon f057>", Core.Resources.BarcodeNotificationFiltered)}");
            Assert.DoesNotContain(Core.Resources.BarcodeNotificationFiltered, cleared);
            Assert.Contains("Pump round", cleared);

            var missing = app.Do("scan NOPE");
            Assert.Contains($"--- alert: {Res.ActivityBarcodeErrorTitle} ---", missing);
            Assert.Contains(Res.ActivityBarcodeErrorMessage, missing);
            // Closing the miss alert leaves the list as it was.
            Assert.Contains("Compressor 3 oil check", app.Do($"tap {Res.ActivityBarcodeErrorOk}"));

            app.Do("tap Scan NFC");
            // An NFC tag read while scanning filters the list the same way a barcode does.
            var tag = app.Do("nfc R-01");
            Assert.Contains("Pump round", tag);
            Assert.DoesNotContain("Compressor 3 oil check", tag);
        }

        [Fact]
        public void J03_rows_show_percent_complete()
        {
            using var app = new RunningApp();
            app.Do("tap Close");
            app.Do("tap Route tablet 1");
            app.Do("tap Pump round");
            app.Do("item 1");
            // Entering one reading in Pump round must show 25% on its row once back on the
            // activity list.
            app.Do($"type {app.Number("[Reading]")} 12");
            app.Do("back");
            Assert.Contains("Pump round | 25% |", app.Do("back"));
        }

        [Fact]
        public void J22_settings_ok_keeps_cancel_drops_and_the_activity_toolbar_follows()
        {
            using var app = new RunningApp();
            app.Do("tap Close");
            app.Do("tap Route tablet 1");
            // Settings are opened from the PC list.
            app.Do("back");
            Assert.Contains($"= {Res.PhotoSize_evLarge}", Line(app.Do("tap Settings"), "picker", Res.ScalePhotosToSize));   // the server's size
            // Cancel keeps the defaults: the NFC button is still shown and pull-to-refresh is off,
            // so a swipe does nothing.
            app.Do("tap Cancel");
            Assert.Contains("[Scan NFC]", app.Do("tap Route tablet 1"));
            Assert.Contains("nothing to pull down", app.Do("swipe down"));

            var settings = app.Do("tap Settings");
            app.Do($"toggle {No(settings, "switch:", Res.ShowNFC)}");
            app.Do($"toggle {No(settings, "switch:", Res.ShowBarcode)}");
            app.Do($"toggle {No(settings, "switch:", Res.SettingsEnablePullToRefresh)}");
            app.Do($"type {No(settings, "[]", Res.SettingsSessionDuration)} 5");
            app.Do($"pick {No(settings, "picker", Res.ScalePhotosToSize)} {Res.PhotoSize_evMedium}");
            // OK saves: the NFC and barcode buttons leave the activity toolbar, and a swipe now
            // refreshes.
            var list = app.Do("tap OK");
            Assert.DoesNotContain("[Scan NFC]", list);
            Assert.DoesNotContain("[Scan barcode]", list);
            var synchronisations = app.Data.All("SynchronizationHistories").Count;
            app.Do("swipe down");
            Assert.Equal(synchronisations + 1, app.Data.All("SynchronizationHistories").Count);

            // Reopening shows every saved value, including the photo size that replaced the
            // server's one.
            settings = app.Do("tap Settings");
            Assert.Contains("switch: off", Line(settings, "switch:", Res.ShowNFC));
            Assert.Contains("switch: on", Line(settings, "switch:", Res.SettingsEnablePullToRefresh));
            Assert.EndsWith("= 5", Line(settings, "[]", Res.SettingsSessionDuration).TrimEnd());
            Assert.Contains($"= {Res.PhotoSize_evMedium}", Line(settings, "picker", Res.ScalePhotosToSize));
            app.Do($"toggle {No(settings, "switch:", Res.SettingsSinglePage)}");
            app.Do("tap Cancel");
            Assert.Contains("switch: on", Line(app.Do("tap Settings"), "switch:", Res.SettingsSinglePage));
        }

        [Fact]
        public void J23_release_notes_show_once_on_the_first_launch_of_a_build()
        {
            using var app = new RunningApp();
            // Only the first line of the release notes is compared, trimmed, because the rendered
            // page may wrap or format the rest.
            var notes = FreshIOC.Container.Resolve<IReleaseNotes>().GetReleaseNotes().Split('\n')[0].Trim();
            Assert.Contains(Res.ReleaseNotesTitle, app.Page);
            Assert.Contains(notes, app.Page);
            Assert.DoesNotContain(Res.ReleaseNotesTitle, app.Do("tap Close"));
            app.Do("tap Route tablet 1");
            Assert.DoesNotContain(Res.ReleaseNotesTitle, app.Do("back"));
            // A second start of the app on the same device shows none.
            using var again = Relaunch(app.Screen);
            // The relaunch opens the remembered PC directly, and the build is already recorded as
            // launched, so no notes appear.
            Assert.Contains("=== Route tablet 1 ===", again.LastScreen);
            Assert.DoesNotContain(Res.ReleaseNotesTitle, again.LastScreen);
        }

        /// <summary>The app's version: its shared version file, compiled into the app's library.</summary>
        static readonly Version AppVersion = typeof(Res).Assembly.GetName().Version;

        [Fact]
        public void J24_about_shows_user_and_versions_and_A2_back_closes_popups_then_pops_pages()
        {
            using var app = new RunningApp();
            // On the first page, back closes the release-notes popup instead of leaving the page.
            Assert.DoesNotContain("--- popup", app.Do("back"));
            app.Do("tap Route tablet 1");
            var about = app.Do("tap About");
            Assert.Contains(string.Format(Core.Resources.AboutUser, "Ann Smith"), about);
            Assert.Contains(string.Format(Core.Resources.AboutServerVersion, app.Data.Single("SupportedFunctionality")["ServerVersion"]), about);
            // The About popup lists the app's name after its element number.
            Assert.Matches(@"--- popup: About ---\n\s*\d+ Gallenex Mobile Inspections\n", about);
            Assert.Contains(string.Format(Core.Resources.AboutVersion, AppVersion.ToString(3), AppVersion.Revision), about);
            // The first back closes About and the second pops the activity list.
            var closed = app.Do("back");
            Assert.Contains("=== Route tablet 1 ===", closed);
            Assert.DoesNotContain("--- popup", closed);
            Assert.Contains("=== Gallenex Mobile Inspections ===", app.Do("back"));
        }

        [Fact]
        public void L2_an_old_cache_file_is_moved_into_the_database_and_deleted_at_start()
        {
            using var app = new RunningApp();
            // An old cache file in the cache folder, written before the next launch.
            var blobs = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "blobs.db");
            using (var cache = new SQLiteConnection(blobs))
            {
                cache.CreateTable<CacheElement>();
                var pc = new MobilePC { UniversalID = Guid.Parse(Pc2), ComputerName = "Route tablet 2" };
                // Stored the way Akavache kept the remembered PC, so the next launch finds Route
                // tablet 2 in it.
                cache.Insert(new CacheElement { Key = "MobilePC", TypeName = typeof(MobilePC).FullName, Value = Bson(pc) });
            }

            // At launch the app moves the entry into its database, opens that PC and deletes the
            // file.
            using var screen = Relaunch(app.Screen);
            Assert.Contains("=== Route tablet 2 ===", screen.LastScreen);
            Assert.False(File.Exists(blobs));
        }

        [Fact]
        public void J01_the_session_ends_after_its_duration_seen_when_L3_resume_reloads_the_page()
        {
            // 0.003 hours is 10.8 seconds, short enough to wait out in a test.
            const double hours = 0.003;
            using var app = new RunningApp(signIn: false);
            app.SignIn("ann", "ann123");
            // Taken right after sign-in, so the wait below outlasts the session by about a second.
            var expiry = DateTime.UtcNow.AddHours(hours);
            app.Do("tap Close");
            var settings = app.Do("tap Settings");
            // Written with the current culture's decimal separator.
            app.Do($"type {No(settings, "[]", Res.SettingsSessionDuration)} {hours.ToString(CultureInfo.CurrentCulture)}");
            Assert.Contains("=== Gallenex Mobile Inspections ===", app.Do("tap OK"));

            app.Do("sleep");
            Thread.Sleep(expiry - DateTime.UtcNow + TimeSpan.FromSeconds(1));
            // Resuming after the wait reloads the page, which finds the session over and returns
            // to Sign in with the expiry message.
            var resumed = app.Do("resume");
            Assert.Contains("=== Sign in ===", resumed);
            Assert.Contains(Core.Resources.LoginSessionExpired, resumed);
        }

        [Fact]
        public void L4_deep_links_at_launch_open_the_pc_list_the_pcs_activities_and_a_checksheet_else_the_list()
        {
            using var app = new RunningApp();
            app.Do("tap Close");
            // Each Relaunch stops the previous screen, so each link is handled at a fresh launch.
            // A computer link only opens the PC list.
            using var computer = Relaunch(app.Screen, $"gallenex://computer?computer={Pc2}");
            Assert.Contains("=== Gallenex Mobile Inspections ===", computer.LastScreen);
            using var activity = Relaunch(computer, $"gallenex://activity?computer={Pc2}");
            Assert.Contains("=== Route tablet 2 ===", activity.LastScreen);
            // A checksheet link opens the checksheet on top of its PC's activities, which back
            // then shows.
            using var checksheet = Relaunch(activity, $"gallenex://checksheet?computer={Pc1}&activity={WorkOrderActivity}");
            Assert.Contains("=== Compressor 3 oil check ===", checksheet.LastScreen);
            Assert.Contains("=== Route tablet 1 ===", checksheet.Do("back"));
            using var unknown = Relaunch(checksheet, $"gallenex://checksheet?computer={Pc1}&activity=60000000-0000-0000-0000-0000000000ff");
            // An activity ID that is not in the data falls back to that PC's activity list.
            Assert.Contains("Pump round |", unknown.LastScreen);
            using var unknownPc = Relaunch(unknown, $"gallenex://checksheet?computer=20000000-0000-0000-0000-0000000000ff&activity={WorkOrderActivity}");
            Assert.DoesNotContain("=== Compressor 3 oil check ===", unknownPc.LastScreen);
            Assert.Null(FreshIOC.Container.Resolve<IPlatform>().LinkLocation);   // cleared, so no later page acts on it
        }

        [Fact]
        public void L5_without_connection_lists_come_from_the_cache_with_a_banner()
        {
            using var app = new RunningApp();
            app.Do("tap Close");
            app.Do("tap Route tablet 1");
            app.Do("back");
            // The DisableConnectivity switch makes lists come from the cache with a banner, and
            // Refresh adds no synchronisation.
            app.Do($"toggle {No(app.Do("tap Settings"), "switch:", Res.DisableConnectivity)}");
            Assert.Contains(Res.NetworkConnectionDisabled, app.Do("tap OK"));
            Assert.Contains(Res.NetworkConnectionDisabled, app.Do("tap Route tablet 1"));
            var synchronisations = app.Data.All("SynchronizationHistories").Count;
            Assert.Contains("Pump round", app.Do("tap Refresh"));
            Assert.Equal(synchronisations, app.Data.All("SynchronizationHistories").Count);

            app.Do($"toggle {No(app.Do("tap Settings"), "switch:", Res.DisableConnectivity)}");
            app.Do("tap OK");
            // With the switch off again but the network down, Refresh still does not synchronise;
            // only going online does.
            app.Do("offline");
            Assert.Contains("Pump round", app.Do("tap Refresh"));
            Assert.Equal(synchronisations, app.Data.All("SynchronizationHistories").Count);
            app.Do("online");
            app.Do("tap Refresh");
            Assert.Equal(synchronisations + 1, app.Data.All("SynchronizationHistories").Count);
        }

        /// <summary>The app ended and started again by the OS on the same device folder, with <paramref name="link"/> as its intent's data.</summary>
        static DeviceScreen Relaunch(DeviceScreen running, string link = null)
        {
            // The running screen is stopped before another app starts on the shared device folder.
            running.Stop();
            RunningApp.ForgetEarlierApp();
            // No command input; output is collected in a StringWriter.
            var screen = new DeviceScreen(TextReader.Null, new StringWriter());
            // Without a link the activity gets no intent; with one it gets an ACTION_VIEW intent
            // carrying the link's URI, as Android delivers a deep link.
            screen.Start(new MainActivity(), link == null ? null : new Intent(Intent.ActionView, Android.Net.Uri.Parse(link)));
            return screen;
        }

        /// <summary>A value as Akavache kept it: Json.NET BSON of <c>{"Value": …}</c>.</summary>
        static byte[] Bson(object value)
        {
            // ToArray still works after the writer has closed the MemoryStream.
            var stream = new MemoryStream();
            using (var writer = new BsonWriter(stream))
                JObject.FromObject(new { Value = value }, JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore })).WriteTo(writer);
            return stream.ToArray();
        }

        /// <summary>The first line containing <paramref name="text"/> at or after the line containing <paramref name="after"/>.</summary>
        static string Line(string page, string text, string after)
        {
            // If no line contains after, FindIndex gives -1 and Skip(-1) skips nothing, so the
            // whole page is searched. First throws when no line contains text.
            var lines = page.Split('\n');
            // In the row "3 Pump round | 0% | 7 <icon f004>", the pattern skips "3 Pump round"
            // because [^|]* cannot cross a pipe, and "0%" has no space after its digits, so it
            // yields "7". No match yields an empty string.
            return lines.Skip(Array.FindIndex(lines, l => l.Contains(after))).First(l => l.Contains(text));
        }

        /// <summary>The number the screen gives the first element containing <paramref name="text"/> at or after <paramref name="after"/>.</summary>
        static string No(string page, string text, string after) =>
            Regex.Match(Line(page, text, after), @"(\d+) [^|]*" + Regex.Escape(text)).Groups[1].Value;

        /// <summary>The number of the heart (favourite) button in the list row containing <paramref name="row"/>.</summary>
        static string Heart(string page, string row) => No(page, "<icon f004>", row);
    }
}
