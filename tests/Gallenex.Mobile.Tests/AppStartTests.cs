/*
 * Starts the app through RunningApp the way the launcher does and checks sign-in, the server's
 * list of mobile PCs, logging out, a sign-in refused by the server data, and managed
 * configuration. Each test sends text commands with Do or SignIn and asserts on the page text that
 * comes back, using resource strings where the app shows them.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

namespace Gallenex.Mobile.Tests
{
    /// <summary>J01 sign in and out, J02 the mobile PCs, A7 managed configuration: the app started as the launcher starts it.</summary>
    [Collection("Device screen")]
    public class AppStartTests
    {
        [Fact]
        public void Signing_in_shows_the_servers_mobile_pcs_and_logging_out_returns_to_sign_in()
        {
            // With signIn false the app stays on the sign-in page, so the test can make the
            // sign-in attempts itself.
            using var app = new RunningApp(signIn: false);
            Assert.Contains("=== Sign in ===", app.Page);

            // An empty password has to give the missing-details message before the real password
            // is accepted.
            Assert.Contains(Core.Resources.LoginMissingDetails, app.SignIn("ann", ""));
            var list = app.SignIn("ann", "ann123");
            Assert.Contains("Route tablet 1", list);
            Assert.Contains("Route tablet 2", list);

            // Close dismisses the release notes shown after sign-in, which brings Log out into
            // reach.
            app.Do("tap Close");
            Assert.Contains("=== Sign in ===", app.Do("tap Log out"));
            Assert.Empty(app.Screen.Errors);
        }

        [Fact]
        public void J01_a_server_listing_no_inspection_endpoints_is_refused_at_sign_in()
        {
            // Each run gets its own temp directory, so the edited service.json never touches the
            // seed data in the build output.
            var data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gallenex-data-" + Guid.NewGuid().ToString("N"))).FullName;
            var seed = Path.Combine(AppContext.BaseDirectory, "data");
            foreach (var file in Directory.GetFiles(seed, "*.json"))
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
            var service = JsonNode.Parse(File.ReadAllText(Path.Combine(seed, "service.json")));
            // Only the copy loses its inspection endpoints; the other seeded JSON files are copied
            // unchanged.
            service["SupportedFunctionality"]["MobileInspectionEndpoints"] = new JsonArray();
            File.WriteAllText(Path.Combine(data, "service.json"), service.ToJsonString());
            using var app = new RunningApp(signIn: false, serverData: data);
            var refused = app.SignIn("ann", "ann123");
            Assert.Contains("=== Sign in ===", refused);
            Assert.Contains(Core.Resources.LoginHardwareEndpointsNotDefined, refused);
            Directory.Delete(data, true);
        }

        [Fact]
        public void A7_managed_configuration_replaces_the_user_settings_on_the_first_load()
        {
            // UserSettingsJson holds JSON text inside JSON, so its inner quotes are escaped twice;
            // DisableConnection then shows up as the disabled-network and no-work messages.
            using (var app = new RunningApp(managedConfiguration: "{\"UserSettingsJson\": \"{\\\"DisableConnection\\\": true}\"}"))
            {
                Assert.Contains(Inspections.Resources.NetworkConnectionDisabled, app.Page);
                Assert.Contains(Inspections.Resources.NoWorkFound, app.Page);
            }

            // This configuration sets ShowNFC directly instead of through a settings document.
            using (var app = new RunningApp(managedConfiguration: "{\"ShowNFC\": false}")) // key by key
            {
                app.Do("tap Close");
                Assert.Contains("toolbar: [Scan barcode] [Upload] ", app.Do("item 1")); // no [Scan NFC]
            }
        }
    }
}
