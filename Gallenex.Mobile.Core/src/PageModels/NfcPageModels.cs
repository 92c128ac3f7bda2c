/*
 * Runs a single NFC read or write while its page is shown. When the page appears and NFC is
 * available, one background wait starts with its own CancellationTokenSource held in waiting.
 * StopWaiting clears and cancels that source when the page disappears or Cancel is pressed. When
 * the exchange finishes, the wait checks that it is still the current one, then stops, logs the
 * outcome, pops the page and passes the result to the subclass's PostProcess handler. The read and
 * write subclasses differ in which INfc call they make; the writer also shows and sends a payload.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Services;

namespace Gallenex.Mobile.Core.PageModels
{
    /// <summary>
    /// Waits for the next NFC tag through <see cref="INfc"/> while its page is shown; then pops and hands the
    /// result to the caller's <see cref="NfcReadPageModelData.PostProcessFxn"/>. Cancel (or leaving the page) stops
    /// waiting.
    /// </summary>
    public abstract class NfcPageModel<TData> : BasePageModel<TData, object> where TData : class
    {
        /// <summary>
        /// Token source of the running wait; null when none is running. Its identity matters: a
        /// finishing wait compares its own source with this field to learn whether it was cancelled
        /// or replaced.
        /// </summary>
        private CancellationTokenSource waiting;
        private string message;

        protected NfcPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IIOC ioc, INfc nfc)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            Nfc = nfc;
            CancelCommand = AddCommand(Cancel, nameof(CancelCommand));
        }

        protected INfc Nfc { get; }

        protected TData Data { get; private set; }

        /// <summary>What the user is asked to do.</summary>
        public string Message
        {
            get => message;
            set
            {
                message = value;
                OnPropertyChanged();
            }
        }

        public IAsyncCommand CancelCommand { get; }

        public override void Initialize(TData initData) => Data = initData;

        public override Task ViewIsAppearingAsync()
        {
            // Covers both a missing service and an unavailable reader. No wait starts, so the page
            // stays until the user cancels.
            if (Nfc?.IsAvailable != true)
            {
                Message = Resources.NfcNotAvailable;
                return Task.CompletedTask;
            }

            // Prevents a second concurrent wait if the page appears again while one is running.
            // The task is not awaited, so appearing returns at once while the wait goes on.
            if (waiting == null)
                _ = WaitForTag(waiting = new CancellationTokenSource());
            return Task.CompletedTask;
        }

        protected override Task ViewIsDisappearingAsync()
        {
            StopWaiting();
            return Task.CompletedTask;
        }

        /// <summary>Reads or writes the next tag.</summary>
        protected abstract Task<NfcResult> Exchange(CancellationToken cancellationToken);

        /// <summary>The caller's handler of the result.</summary>
        protected abstract Func<NfcResult, Task> PostProcess { get; }

        private async Task WaitForTag(CancellationTokenSource cancellation)
        {
            NfcResult result;
            try
            {
                result = await Exchange(cancellation.Token);
            }
            catch (OperationCanceledException)
            {
                // A cancelled exchange ends here without popping; whoever cancelled has already
                // cleared waiting.
                return;
            }
            catch (Exception e)
            {
                // Any other error becomes a failed result carrying the exception message, so the
                // page still pops and the caller's handler still runs.
                Trace?.TrackException(e);
                result = new NfcResult { Success = false, Data = e.Message };
            }

            // An exchange that completes normally after Cancel or a page leave finds waiting null
            // or holding a newer source, so its result is dropped.
            if (waiting != cancellation)
                return;
            StopWaiting();
            // Success is logged as "True" or "False", or as null when the exchange returned no
            // result.
            Trace?.TrackEvent<NfcPageModel<TData>>("NFC tag", new System.Collections.Generic.Dictionary<string, string> { { "Success", result?.Success.ToString() } });
            await PopPageModel();
            // Runs after the pop, so the handler acts from the caller's page. A null result or a
            // missing handler skips it.
            if (PostProcess != null && result != null)
                await PostProcess(result);
        }

        private async Task Cancel()
        {
            StopWaiting();
            await PopPageModel();
        }

        private void StopWaiting()
        {
            // The field is cleared before cancelling, so a wait that finishes during the cancel
            // already sees that it is no longer current.
            var cancellation = waiting;
            waiting = null;
            cancellation?.Cancel();
        }
    }

    /// <summary>Reads the text of the next NFC tag.</summary>
    public class NfcReadPageModel : NfcPageModel<NfcReadPageModelData>
    {
        public NfcReadPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IIOC ioc, INfc nfc)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc, nfc)
        {
            Title = Resources.NfcReadTitle;
            Message = Resources.NfcReadMessage;
        }

        protected override Func<NfcResult, Task> PostProcess => Data?.PostProcessFxn;

        protected override Task<NfcResult> Exchange(CancellationToken cancellationToken) => Nfc.ReadTagAsync(cancellationToken);
    }

    /// <summary>Writes the payload to the next NFC tag.</summary>
    public class NfcWritePageModel : NfcPageModel<NfcWritePageModelData>
    {
        public NfcWritePageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IIOC ioc, INfc nfc)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc, nfc)
        {
            Title = Resources.NfcWriteTitle;
        }

        /// <summary>The text that will be written.</summary>
        public string Payload => Data?.Payload;

        public override void Initialize(NfcWritePageModelData initData)
        {
            base.Initialize(initData);
            // With null init data the prompt is formatted with an empty slot, since string.Format
            // writes null as empty.
            Message = string.Format(Resources.NfcWriteMessage, initData?.Payload);
            // Payload is computed from Data, so its change is raised by hand once Data has been
            // set.
            OnPropertyChanged(nameof(Payload));
        }

        protected override Func<NfcResult, Task> PostProcess => Data?.PostProcessFxn;

        /// <summary>
        /// An empty string is written when no payload was given.
        /// </summary>
        protected override Task<NfcResult> Exchange(CancellationToken cancellationToken) => Nfc.WriteTagAsync(Payload ?? string.Empty, cancellationToken);
    }
}
