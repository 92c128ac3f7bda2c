using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android;
using Android.OS;
using FreshMvvm;
using Gallenex.Mobile.Core;
using Gallenex.Mobile.Core.Behaviors;
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Controls;
using Gallenex.Mobile.Core.Converters;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Core.Pages;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Core.Styles;
using Server;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

// The tests share process-wide state (the IoC container, the session, the device screen), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gallenex.Mobile.Tests
{
    /// <summary>The core's UI half: navigation with Init/ReverseInit, sign-in and logout, the number check of entries.</summary>
    [Collection("Device screen")]
    public class CoreUiTests
    {
        public class FirstPageModel : BasePageModel<string, int>
        {
            public FirstPageModel() : base(null, null, null, null, null, null, null)
            {
                NextCommand = AddCommand(() => PushPageModel<SecondPageModel, string>("hello from first"));
            }

            public IAsyncCommand NextCommand { get; }

            public string Returned { get; private set; } = "nothing returned";

            public override void Initialize(string initData) => Title = initData;

            public override void ReverseInitialize(int returnedData)
            {
                Returned = "returned " + returnedData;
                OnPropertyChanged(nameof(Returned));
            }
        }

        public class FirstPage : BasePage
        {
            public FirstPage() => Content = new StackLayout { Children = { Bound(new Label(), "Returned"), Bound(new Button { Text = "Next" }, "NextCommand") } };
        }

        public class SecondPageModel : BasePageModel<string, object>
        {
            public SecondPageModel() : base(null, null, null, null, null, null, null)
            {
                Title = "Second";
                DoneCommand = AddCommand(() => PopPageModel(42));
            }

            public IAsyncCommand DoneCommand { get; }

            public string Got { get; private set; }

            public override void Initialize(string initData) => Got = "got " + initData;
        }

        public class SecondPage : BasePage
        {
            public SecondPage() => Content = new StackLayout { Children = { Bound(new Label(), "Got"), Bound(new Button { Text = "Done" }, "DoneCommand") } };
        }

        /// <summary>The app's root after sign-in.</summary>
        public class HomePageModel : BasePageModel<object, object>
        {
            public HomePageModel(ILoginProvider login, ISQLiteInstance db, IEventTrace trace, IUsageTimer timer, IPlatform platform, IUserSettings settings, IIOC ioc)
                : base(login, db, trace, timer, platform, settings, ioc)
            {
                Title = "Home";
            }

            public string User => "signed in as " + SessionManager.Instance.LoginInfo?.UserName;
        }

        public class HomePage : BasePage
        {
            public HomePage() => Content = new StackLayout { Children = { Bound(new Label(), "User"), Bound(new Button { Text = "Log out" }, "LogoutCommand") } };
        }

        sealed class Repository : CoreDataRepository
        {
            public Repository(IRestProvider rest, IEventTrace trace) : base(rest, trace, null, null) { }

            protected override string RepositoryMidpoint => "inspections";
        }

        sealed class TestApp : CoreApp
        {
            public TestApp()
            {
                AppTitle = "Gallenex sign-in";
                FreshIOC.Container.Register<ICoreDataRepository, Repository>().AsSingleton();
                SetupNavigationStack<HomePageModel>();
            }

            public override ITableTypeProvider TableTypeProvider => new CoreTableTypeProvider();
        }

        sealed class TestActivity : FormsAppCompatActivity
        {
            readonly Func<Xamarin.Forms.Application> app;

            public TestActivity(Func<Xamarin.Forms.Application> app) => this.app = app;

            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                Forms.Init(this, savedInstanceState);
                LoadApplication(app());
            }
        }

        static T Bound<T>(T view, string path) where T : View
        {
            view.SetBinding(view is Button ? Button.CommandProperty : Label.TextProperty, path);
            return view;
        }

        /// <summary>The number the screen gives the element whose line contains <paramref name="text"/>.</summary>
        static string Number(string screen, string text) =>
            Regex.Match(screen.Split('\n').First(l => l.Contains(text)), @"^\s*(\d+)").Groups[1].Value;

        [Fact]
        public void A_pushed_page_model_gets_its_init_data_and_hands_data_back_when_popped()
        {
            using var screen = new DeviceScreen(TextReader.Null, new StringWriter());
            var first = screen.Start(new TestActivity(() => new Xamarin.Forms.Application
            {
                MainPage = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<FirstPageModel>("First")),
            }));
            Assert.Contains("=== First ===", first);
            Assert.Contains("nothing returned", first);

            var second = screen.Do("tap Next");
            Assert.Contains("=== Second ===", second);
            Assert.Contains("got hello from first", second);

            var back = screen.Do("tap Done");
            Assert.Contains("=== First ===", back);
            Assert.Contains("returned 42", back);
            Assert.Empty(screen.Errors);
        }

        [Fact]
        public void Sign_in_refuses_an_empty_field_then_shows_the_root_and_logout_returns_to_sign_in()
        {
            var device = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "core-ui-" + Guid.NewGuid().ToString("N"))).FullName;
            var previous = Environment.GetEnvironmentVariable(Xamarin.Essentials.FileSystem.DeviceFolderVariable);
            Environment.SetEnvironmentVariable(Xamarin.Essentials.FileSystem.DeviceFolderVariable, device);
            var server = ServerHost.Start();
            try
            {
                using var screen = new DeviceScreen(TextReader.Null, new StringWriter());
                var login = screen.Start(new TestActivity(() => new TestApp()));
                Assert.Contains("=== Gallenex sign-in ===", login);

                screen.Do($"type {Number(login, "[Server address]")} {ServerHost.Url(server)}");
                login = screen.Do($"type {Number(login, "[User name]")} ann");
                var refused = screen.Do("tap Sign in");
                Assert.Contains(Core.Resources.LoginMissingDetails, refused);
                Assert.Null(SessionManager.Instance.LoginInfo);

                screen.Do($"type {Number(refused, "[Password]")} ann123");
                var home = screen.Do("tap Sign in");
                Assert.Contains("=== Home ===", home);
                Assert.Contains("signed in as ann", home);

                var signIn = screen.Do("tap Log out");
                Assert.Contains("=== Gallenex sign-in ===", signIn);
                Assert.Null(SessionManager.Instance.LoginInfo);
                Assert.Empty(screen.Errors);
            }
            finally
            {
                new LoginProvider(null, null, null).LogoutAsync().Wait();
                ServerHost.Stop(server);
                Environment.SetEnvironmentVariable(Xamarin.Essentials.FileSystem.DeviceFolderVariable, previous);
                Directory.Delete(device, true);
            }
        }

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
