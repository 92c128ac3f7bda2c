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
            using var app = new RunningApp(signIn: false);
            Assert.Contains("=== Sign in ===", app.Page);

            Assert.Contains(Core.Resources.LoginMissingDetails, app.SignIn("ann", ""));
            var list = app.SignIn("ann", "ann123");
            Assert.Contains("Route tablet 1", list);
            Assert.Contains("Route tablet 2", list);

            app.Do("tap Close");
            Assert.Contains("=== Sign in ===", app.Do("tap Log out"));
            Assert.Empty(app.Screen.Errors);
        }

        [Fact]
        public void A7_managed_configuration_replaces_the_user_settings_on_the_first_load()
        {
            using var app = new RunningApp(managedConfiguration: "{\"UserSettingsJson\": \"{\\\"DisableConnection\\\": true}\"}");
            Assert.Contains(Inspections.Resources.NetworkConnectionDisabled, app.Page);
            Assert.Contains(Inspections.Resources.NoWorkFound, app.Page);
        }
    }
}
