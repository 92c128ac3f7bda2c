using System.Collections.Generic;
using System.IO;
using Android;
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Gallenex.Mobile.Tests
{
    /// <summary>The device screen (stubs/Android) driving a small app the way a finger and the OS would.</summary>
    [Collection("Device screen")]
    public class DeviceScreenTests
    {
        sealed class TestApp : Xamarin.Forms.Application
        {
            public readonly List<string> Events = new List<string>();
            public readonly Label Status = new Label { Text = "ready" };

            public TestApp()
            {
                var name = new Entry { Placeholder = "Name" };
                var hello = new Label();
                name.TextChanged += (s, e) => hello.Text = "Hello " + e.NewTextValue;
                var list = new CollectionView { ItemsSource = new[] { "Pump", "Valve" }, SelectionMode = SelectionMode.Single };
                list.SelectionChanged += (s, e) => Status.Text = "selected " + list.SelectedItem;
                var start = new ContentPage { Title = "Start" };
                start.ToolbarItems.Add(new ToolbarItem { Text = "Off", Command = new Command(() => { }, () => false) });
                start.Content = new StackLayout { Children = {
                    Status, name, hello,
                    new Button { Text = "Greet", Command = new Command(async () => Status.Text = "answer " + await start.DisplayAlert("Hi", "Hello?", "Yes", "No")) },
                    new Button { Text = "Next", Command = new Command(async () => await start.Navigation.PushAsync(new ContentPage { Title = "Second" })) },
                    list } };
                MainPage = new NavigationPage(start);
            }

            protected override void OnStart() => Events.Add("start");
            protected override void OnSleep() => Events.Add("sleep");
            protected override void OnResume() => Events.Add("resume");
        }

        sealed class ScanReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent) => App.Status.Text = "scan " + intent.GetStringExtra(DeviceScreen.ScanDataExtra);
        }

        sealed class TestActivity : FormsAppCompatActivity
        {
            public TestApp App { get; private set; }

            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                Forms.Init(this, savedInstanceState);
                RegisterReceiver(new ScanReceiver(), new IntentFilter(DeviceScreen.ScanAction));
                LoadApplication(App = new TestApp());
            }

            protected override void OnNewIntent(Intent intent)
            {
                var tag = (Tag)intent.GetParcelableExtra(NfcAdapter.ExtraTag);
                var ndef = Ndef.Get(tag);
                ndef.Connect();
                ndef.WriteNdefMessage(new NdefMessage(NdefRecord.CreateTextRecord("en", "written")));
                App.Status.Text = "nfc " + ((NdefMessage)intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages)[0]).GetRecords().Length;
            }
        }

        static TestApp App => (TestApp)Xamarin.Forms.Application.Current;

        [Fact]
        public void Commands_act_like_a_finger_and_the_screen_shows_the_result()
        {
            using var screen = new DeviceScreen(TextReader.Null, new StringWriter());
            var first = screen.Start(new TestActivity());
            Assert.Contains("=== Start ===", first);
            Assert.Contains("toolbar: [Off](off)", first);
            Assert.Contains(" 2 [Name] = ", first);
            Assert.Contains("Hello Ann", screen.Do("type 2 Ann"));
            Assert.Contains("--- alert: Hi ---", screen.Do("tap Greet"));
            Assert.Contains("answer True", screen.Do("tap Yes"));
            Assert.Contains("#2* Valve", screen.Do("item 2"));
            Assert.Contains("=== Second ===", screen.Do("tap Next"));
            Assert.Contains("=== Start ===", screen.Do("back"));
            Assert.Contains("(home screen)", screen.Do("back"));
            Assert.Contains("=== Start ===", screen.Do("resume"));
            var app = App;
            screen.Stop();
            Assert.Equal(new[] { "start", "sleep", "resume", "sleep" }, app.Events);
            Assert.Empty(screen.Errors);
        }

        [Fact]
        public void Scanner_nfc_and_network_reach_the_app()
        {
            using var screen = new DeviceScreen(TextReader.Null, new StringWriter());
            screen.Start(new TestActivity());
            Assert.Contains("scan A-1", screen.Do("scan A-1"));
            var nfc = screen.Do("nfc hello");
            Assert.Contains("nfc 1", nfc);
            Assert.Contains("! nfc tag written: written", nfc);
            Assert.Contains("(offline)", screen.Do("offline"));
            Assert.Equal(Xamarin.Essentials.NetworkAccess.None, Xamarin.Essentials.Connectivity.NetworkAccess);
            Assert.DoesNotContain("(offline)", screen.Do("online"));
            Assert.Empty(screen.Errors);
        }
    }
}
