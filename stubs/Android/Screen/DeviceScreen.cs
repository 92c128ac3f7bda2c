// Part of the Android stand-in: the device screen. It plays the OS and the phone's display and touch
// in a terminal: it runs the activity's lifecycle on a UI thread, reads commands (one a line) and,
// once the app is idle after each, prints the current page. See README for the commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Application = Xamarin.Forms.Application;
using Essentials = Xamarin.Essentials;

namespace Android
{
    /// <summary>
    /// The phone. Drive it with <see cref="Run"/> (reads commands from the input until it ends) or step
    /// by step: <see cref="Start"/>, then <see cref="Do"/> per command, then <see cref="Stop"/>. Each step
    /// returns the screen it printed.
    /// </summary>
    public sealed partial class DeviceScreen : IDisposable
    {
        /// <summary>Broadcast action of the hardware scanner's intent (`scan &lt;code&gt;`).</summary>
        public const string ScanAction = "com.gallenex.mobile.SCAN";

        /// <summary>Intent extra holding the scanned code (as DataWedge names it).</summary>
        public const string ScanDataExtra = "com.symbol.datawedge.data_string";

        /// <summary>Intent extra holding the symbology.</summary>
        public const string ScanLabelTypeExtra = "com.symbol.datawedge.label_type";

        readonly TextReader input;
        readonly TextWriter output;
        readonly List<string> notices = new List<string>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly List<Exception> errors = new List<Exception>();
        UiLoop loop;
        Snapshot frame = new Snapshot();
        TaskCompletionSource<string> gallery;
        bool background, ended;

        public DeviceScreen(TextReader input = null, TextWriter output = null)
        {
            this.input = input ?? Console.In;
            this.output = output ?? Console.Out;
        }

        /// <summary>The running screen (one at a time).</summary>
        public static DeviceScreen Current { get; private set; }

        /// <summary>How long the UI thread must stay quiet before the page is printed.</summary>
        public TimeSpan SettleTime { get; set; } = TimeSpan.FromMilliseconds(100);

        /// <summary>How long work started from a UI event (async void) is waited for.</summary>
        public TimeSpan BusyTimeout { get; set; } = TimeSpan.FromSeconds(20);

        /// <summary>The longest a command waits for the app to become idle.</summary>
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(60);

        /// <summary>Where full exception traces go (the screen shows one line each); stderr by default.</summary>
        public TextWriter Log { get; set; } = Console.Error;

        public Activity Activity { get; private set; }

        public Application Application { get; private set; }

        /// <summary>False once the app has ended (quit, Finish, end of input).</summary>
        public bool IsRunning => loop != null && !ended;

        /// <summary>The last screen printed.</summary>
        public string LastScreen { get; private set; }

        /// <summary>Unhandled exceptions of the app so far (the screen shows them as `! crash:` lines).</summary>
        public IReadOnlyList<Exception> Errors { get { lock (errors) return errors.ToArray(); } }

        internal bool IsInvokeRequired => loop != null && !loop.IsUiThread;

        /// <summary>Queues work on the UI thread (what Device.BeginInvokeOnMainThread does).</summary>
        public void Post(Action action) => loop?.Post(_ => action(), null);

        /// <summary>Runs code on the UI thread and returns its result (for tests).</summary>
        public T OnUiThread<T>(Func<T> func) => loop.Invoke(func);

        public void OnUiThread(Action action) => loop.Invoke(action);

        /// <summary>
        /// Starts the app as the launcher does: the activity gets the intent (a deep link, or MAIN),
        /// OnCreate, OnStart, OnResume on the UI thread; returns the first screen once idle.
        /// </summary>
        public string Start(Activity activity, Intent intent = null, Bundle savedInstanceState = null)
        {
            if (Current != null && Current != this)
            {
                throw new InvalidOperationException("Another device screen is running; stop it first.");
            }

            Current = this;
            loop = new UiLoop(Crash);
            Essentials.Connectivity.SetNetworkAccess(Essentials.NetworkAccess.Internet);
            Essentials.MediaPicker.PickPhotoHandler = OpenGallery;
            Essentials.Launcher.Opened += OnLauncherOpened;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, a) => dialogs.Add(Dialog.Alert(a)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, a) => dialogs.Add(Dialog.Sheet(a)));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (_, a) => dialogs.Add(Dialog.Prompt(a)));
            try
            {
                loop.Invoke(() =>
                {
                    Activity = activity ?? throw new ArgumentNullException(nameof(activity));
                    activity.Intent = intent ?? new Intent(Intent.ActionMain);
                    activity.OnCreate(savedInstanceState);
                    activity.OnStart();
                    activity.OnResume();
                });
            }
            catch
            {
                Stop();
                throw;
            }

            return Show(null);
        }

        /// <summary>Runs one command (as typed), waits until the app is idle and returns the printed screen.</summary>
        public string Do(string command)
        {
            command = command?.Trim() ?? string.Empty;
            try
            {
                if (gallery != null && command != "back" && command != "quit")
                {
                    if (!File.Exists(command))
                    {
                        Notice($"the gallery has no picture {command}");
                    }
                    else
                    {
                        var chosen = gallery;
                        gallery = null;
                        loop.Invoke(() => chosen.TrySetResult(Path.GetFullPath(command)));
                    }
                }
                else
                {
                    Execute(command);
                }
            }
            catch (Exception e) when (!(e is InvalidOperationException && ended))
            {
                Crash(e);
            }

            return Show(command);
        }

        /// <summary>Starts the app, runs the input's commands until it ends (or `quit`), then ends the app.</summary>
        public int Run(Activity activity, Intent intent = null)
        {
            try
            {
                Start(activity, intent);
                string line;
                while (IsRunning && (line = input.ReadLine()) != null)
                {
                    Do(line);
                }
            }
            finally
            {
                Stop();
            }

            return 0;
        }

        /// <summary>Ends the app (OnPause, OnStop — the app's OnSleep — and OnDestroy) and the UI thread.</summary>
        public void Stop()
        {
            if (loop == null) return;
            try
            {
                if (Activity != null && !background)
                {
                    loop.Invoke(() => { Activity.OnPause(); Activity.OnStop(); });
                }

                loop.Invoke(() =>
                {
                    Activity?.OnDestroy();
                    foreach (var popup in PopupNavigation.Instance.PopupStack.Reverse())
                    {
                        PopupNavigation.Instance.RemovePageAsync(popup, false);
                    }
                });
            }
            catch (Exception e)
            {
                Crash(e);
            }
            finally
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
                Essentials.MediaPicker.PickPhotoHandler = null;
                Essentials.Launcher.Opened -= OnLauncherOpened;
                Context.ForgetReceivers();
                loop.Stop();
                loop = null;
                ended = true;
                if (Current == this) Current = null;
            }
        }

        public void Dispose() => Stop();

        internal void Load(Activity activity, Application application)
        {
            Activity = activity;
            Application = application;
        }

        internal void MoveToBackground()
        {
            if (background) return;
            Activity.OnPause();
            Activity.OnStop();
            background = true;
            Notice("the app went to the background (`resume` brings it back)");
        }

        internal void EndApp()
        {
            ended = true;
            Notice("the app has ended");
        }

        void Notice(string text)
        {
            lock (notices) notices.Add(text);
        }

        void Crash(Exception e)
        {
            lock (errors) errors.Add(e);
            Notice($"crash: {e.GetType().Name}: {e.Message}");
            Log?.WriteLine($"[device] unhandled exception: {e}");
        }

        void OnLauncherOpened(object sender, Essentials.LauncherEventArgs e)
            => Notice($"opens {(e.IsFile ? "file " : string.Empty)}{e.Target}{(string.IsNullOrEmpty(e.Title) ? string.Empty : $" ({e.Title})")}");

        Task<string> OpenGallery(Essentials.MediaPickerOptions options)
        {
            var chosen = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            gallery = chosen;
            return chosen.Task;
        }

        bool WaitingForUser => background || gallery != null || dialogs.Count > 0;

        /// <summary>Waits until the app is idle and its screen stays the same for a settle time, then prints it.</summary>
        string Show(string command)
        {
            var started = Environment.TickCount64;
            string previous = null;
            Snapshot current = null;
            while (loop != null)
            {
                // After two seconds a steady screen is enough, so chatty timers cannot hold the screen back.
                var elapsed = Environment.TickCount64 - started;
                var late = elapsed > MaxWait.TotalMilliseconds;
                if (late || loop.IsIdle(elapsed > 2000 ? TimeSpan.FromMilliseconds(20) : SettleTime, BusyTimeout, WaitingForUser))
                {
                    var (changed, next) = loop.Invoke(() => (SyncPages(), SafeRender()), quiet: true);
                    current = next;
                    if ((!changed && next.Text == previous) || late)
                    {
                        break;
                    }

                    previous = next.Text;
                    loop.Touch();
                }

                Thread.Sleep(10);
            }

            frame = current ?? frame;
            var text = new System.Text.StringBuilder();
            if (command != null) text.AppendLine("> " + command);
            lock (notices)
            {
                notices.ForEach(n => text.AppendLine("! " + n));
                notices.Clear();
            }

            text.Append(current?.Text ?? string.Empty);
            LastScreen = text.ToString();
            output.WriteLine(LastScreen);
            output.Flush();
            return LastScreen;
        }

        Snapshot SafeRender()
        {
            try
            {
                return Render();
            }
            catch (Exception e)
            {
                Crash(e);
                var broken = new Snapshot();
                broken.Lines.AppendLine($"=== (the screen could not be drawn: {e.GetType().Name}) ===");
                return broken;
            }
        }

        void Execute(string command)
        {
            var words = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = words.Length > 0 ? words[0].ToLowerInvariant() : string.Empty;
            var rest = words.Length > 1 ? words[1].Trim() : string.Empty;
            if (ended && verb != "" && verb != "wait")
            {
                Notice("the app has ended");
                return;
            }

            if (background && verb != "resume" && verb != "wait" && verb != "quit" && verb != "" && verb != "help")
            {
                Notice("the app is in the background: `resume` first");
                return;
            }

            switch (verb)
            {
                case "": return;
                case "help": Notice(Help); return;
                case "wait":
                    if (double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds)) Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    else Notice("wait how many seconds?");
                    return;
                case "quit": ended = true; return;
                case "offline": loop.Invoke(() => Essentials.Connectivity.SetNetworkAccess(Essentials.NetworkAccess.None)); return;
                case "online": loop.Invoke(() => Essentials.Connectivity.SetNetworkAccess(Essentials.NetworkAccess.Internet)); return;
                case "sleep": loop.Invoke(MoveToBackground); return;
                case "resume": loop.Invoke(Resume); return;
                case "scan": loop.Invoke(() => Scan(rest)); return;
                case "nfc": loop.Invoke(() => Nfc(rest)); return;
                case "back": loop.Invoke(Back); return;
            }

            loop.Invoke(() => Touch(verb, rest));
        }

        const string Help = "commands: tap <n|text>, type <n> <text>, item <n>, pick <n> <option|colour>, toggle <n>, slide <n> <value>, "
            + "tab <name>, swipe left|right|down, back, scan <code>, nfc <text>, offline, online, sleep, resume, wait <seconds>, quit";

        void Resume()
        {
            if (!background) return;
            background = false;
            Activity.OnRestart();
            Activity.OnStart();
            Activity.OnResume();
        }

        void Scan(string code)
        {
            var intent = new Intent(ScanAction).PutExtra(ScanDataExtra, code).PutExtra(ScanLabelTypeExtra, "LABEL-TYPE-CODE128");
            if (Context.Deliver(intent) == 0) Notice("the scanner read " + code + ", but no app listens to it");
        }

        void Nfc(string text)
        {
            var tag = new Tag(new NdefMessage(NdefRecord.CreateTextRecord("en", text)));
            tag.Written += t => Notice("nfc tag written: " + t.Message.Text);
            var intent = new Intent(NfcAdapter.ActionNdefDiscovered)
                .PutExtra(NfcAdapter.ExtraTag, tag)
                .PutExtra(NfcAdapter.ExtraNdefMessages, new IParcelable[] { tag.Message });
            Activity.OnNewIntent(intent);
        }

        /// <summary>The back key: closes the gallery or a dialog, else goes to the activity (popups, pages, home).</summary>
        void Back()
        {
            if (gallery != null)
            {
                var chosen = gallery;
                gallery = null;
                chosen.TrySetResult(null);
            }
            else if (dialogs.Count > 0)
            {
                var dialog = dialogs[dialogs.Count - 1];
                dialogs.Remove(dialog);
                dialog.Cancel();
            }
            else
            {
                Activity.OnBackPressed();
            }
        }
    }
}
