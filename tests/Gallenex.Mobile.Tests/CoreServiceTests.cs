/*
 * Tests the core's SQLite storage against a database file in a folder made for each test, and its
 * REST and sign-in calls against a server that each test starts through ServerHost and stops in a
 * finally block. xUnit builds a new class instance for each test, so every test gets a fresh
 * folder; Dispose then resets the shared session duration, logs out and deletes the folder. The
 * helpers build the pieces: Database opens the test's file with CheckSheet added to the core
 * tables, Login wires a LoginProvider over its own RestProvider, and Sheet makes a checksheet
 * whose readings carry the given notes. The database tests close their instance before returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Database;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Messages;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Inspections.Model;
using Server;
using Xunit;

namespace Gallenex.Mobile.Tests
{
    /// <summary>The core's database, REST and sign-in services, the latter against the stand-in server.</summary>
    public class CoreServiceTests : IDisposable
    {
        /// <summary>
        /// Format "N" gives the GUID as 32 hex digits without hyphens, so folders from different
        /// tests never collide.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// The session and sign-in live in process-wide state, so each test's changes are undone
        /// here before the next test runs.
        /// </summary>
        public void Dispose()
        {
            SessionManager.Instance.SessionDuration = SessionManager.DefaultSessionDuration;
            // Wait blocks because Dispose cannot be async; logging out keeps a sign-in made by one
            // test from carrying into the next.
            new LoginProvider(null, null, null).LogoutAsync().Wait();
            // Recursive delete removes the database file together with anything else the test
            // wrote there.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Appending CheckSheet to the core's model types gives the database a table for the
        /// inspections model as well as the core ones.
        /// </summary>
        sealed class Tables : CoreTableTypeProvider
        {
            public override IEnumerable<Type> ModelTypes => base.ModelTypes.Append(typeof(CheckSheet));
        }

        /// <summary>
        /// Every call opens a new instance over the same file, test.db3, in this test's folder.
        /// </summary>
        SQLiteInstance Database() => new SQLiteInstance(new Tables(), Path.Combine(folder, "test.db3"));

        static LoginProvider Login() => new LoginProvider(new Inspections.Services.DataRepository(new RestProvider(new EventTrace()), new EventTrace(), null, null), null, new EventTrace());

        /// <summary>
        /// A null downloadedAt makes a sheet that was never downloaded; each reading gets its own
        /// ID and a note, so tests can find readings by note.
        /// </summary>
        static CheckSheet Sheet(DateTime? downloadedAt, params string[] readingNotes)
        {
            var sheet = new CheckSheet
            {
                UniversalID = Guid.NewGuid(), DateCreated = DateTime.UtcNow, LastDownloadedAt = downloadedAt,
                Readings = readingNotes.Select(n => new IndicatorReading { UniversalID = Guid.NewGuid(), Notes = n }).ToList(),
            };
            return sheet;
        }

        [Fact]
        public async Task A_checksheet_comes_back_with_its_readings_unchanged_and_in_utc_and_old_downloads_expire()
        {
            var db = Database();
            var sheet = Sheet(DateTime.UtcNow, "first", "second");
            // The readings are written along with the sheet, which the read-back below depends on.
            await db.InsertOrReplaceWithChildren(sheet, true);

            var back = await db.GetResultWithChildren<CheckSheet>(sheet.UniversalID);
            Assert.Equal(new[] { "first", "second" }, back.Readings.Select(r => r.Notes).OrderBy(n => n));
            // Cast lets the sheet join its readings in one sequence, so neither the sheet nor any
            // reading may come back still loading or marked changed.
            Assert.All(back.Readings.Cast<Persistent>().Append(back), p => Assert.False(p.Loading || p.IsChanged));
            // The stored date must come back tagged as UTC and with the same value.
            Assert.Equal(DateTimeKind.Utc, back.DateCreated.Value.Kind);
            Assert.Equal(sheet.DateCreated, back.DateCreated);

            // The stored settings say 10 days: 20 days old goes, 5 days old and never downloaded stay.
            await db.Insert(new UserSettings { ExpiredDataInterval = TimeSpan.FromDays(10) });
            var old = Sheet(DateTime.UtcNow.AddDays(-20));
            var recent = Sheet(DateTime.UtcNow.AddDays(-5));
            var local = Sheet(null);
            await db.InsertOrReplaceAllWithChildren(new[] { old, recent, local });
            // With the 10-day setting, only the sheet downloaded 20 days ago is past the limit;
            // the 5-day one is inside it, and the one with no download date must not be treated as
            // expired.
            await db.RemoveExpired<CheckSheet>();

            var left = (await db.GetPersistentTable<CheckSheet>()).Select(c => c.UniversalID).ToList();
            Assert.DoesNotContain(old.UniversalID, left);
            Assert.Contains(recent.UniversalID, left);
            Assert.Contains(local.UniversalID, left);
            await db.CloseAsync();
        }

        [Fact]
        public async Task Only_changed_objects_are_written_and_they_end_unchanged()
        {
            var db = Database();
            var sheet = Sheet(DateTime.UtcNow, "a", "b");
            await db.InsertOrReplaceWithChildren(sheet, true);
            var back = await db.GetResultWithChildren<CheckSheet>(sheet.UniversalID);
            var (edited, untouched) = (back.Readings.Single(r => r.Notes == "a"), back.Readings.Single(r => r.Notes == "b"));
            edited.Notes = "a2";
            untouched.Notes = "b2";
            // Clearing the flag by hand makes the second reading look untouched, so the write
            // below must skip it and its stored note stays "b".
            untouched.IsChanged = false;

            await db.InsertOrReplaceChanged(back);

            Assert.False(edited.IsChanged);
            var stored = await db.GetResultWithChildren<CheckSheet>(sheet.UniversalID);
            Assert.Equal(new[] { "a2", "b" }, stored.Readings.Select(r => r.Notes).OrderBy(n => n));
            await db.CloseAsync();
        }

        [Fact]
        public async Task A_rest_call_needs_a_valid_token()
        {
            var server = ServerHost.Start();
            try
            {
                var rest = new RestProvider(new EventTrace());
                var login = Login();
                // A sign-in whose token the server refuses; the REST call then returns null
                // instead of the list.
                await login.SetLoginInfo(new LoginInfo { ServerAddress = ServerHost.Url(server), AccessToken = "not-a-token", SignedInAt = DateTime.UtcNow });
                // This RestProvider is not the one inside Login, so the token it sends comes from
                // shared sign-in state, which is also why the call after LoginAsync succeeds.
                Assert.Null(await rest.GetData<IList<MobilePC>>("api/v1/inspections/mobilepcs"));

                // LoginAsync returns null on success and a failure object otherwise.
                Assert.Null(await login.LoginAsync(ServerHost.Url(server), "ann", "ann123"));
                var pcs = await rest.GetData<IList<MobilePC>>("api/v1/inspections/mobilepcs");
                // The server holds two mobile PCs; objects built from its answer must end neither
                // loading nor changed.
                Assert.Equal(2, pcs.Count);
                Assert.All(pcs, pc => Assert.False(pc.Loading || pc.IsChanged));
            }
            finally
            {
                ServerHost.Stop(server);
            }
        }

        [Fact]
        public async Task A_wrong_password_is_refused()
        {
            var server = ServerHost.Start();
            try
            {
                var login = Login();
                var failure = await login.LoginAsync(ServerHost.Url(server), "ann", "wrong");
                // The null-conditional turns an unexpected success into an assertion failure
                // instead of a null reference exception.
                Assert.Equal(LoginFailedReason.InvalidCredentials, failure?.Reason);
                // A refused sign-in must leave no valid login info behind.
                Assert.Null(await login.GetAndValidateLoginInfo());
            }
            finally
            {
                ServerHost.Stop(server);
            }
        }
    }
}
