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
