/*
 * Turns the activity's tag intents into awaited results. ReadTagAsync and WriteTagAsync both go
 * through Wait, which cancels any earlier waiting task, so one request waits at a time. A non-null
 * payloadToWrite marks that request as a write. OnTagDiscovered takes the pending request, clears
 * it and completes it. A write puts the payload on the tag as one NDEF text record; a read returns
 * the text of the first record in the intent's messages.
 */
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Services;

namespace Gallenex.Mobile.Inspections.Droid.Services
{
    /// <summary>
    /// NFC tags from the activity's tag intents: a read or write that is waiting takes the next tag
    /// that comes near; tags with nobody waiting are ignored.
    /// </summary>
    public class NfcService : INfc
    {
        private TaskCompletionSource<NfcResult> pending;
        private string payloadToWrite;

        public bool IsAvailable => true;

        public Task<NfcResult> ReadTagAsync(CancellationToken cancellationToken) => Wait(null, cancellationToken);

        /// <summary>
        /// A null payload becomes empty, because null is what marks a read.
        /// </summary>
        public Task<NfcResult> WriteTagAsync(string payload, CancellationToken cancellationToken) => Wait(payload ?? string.Empty, cancellationToken);

        private Task<NfcResult> Wait(string payload, CancellationToken cancellationToken)
        {
            pending?.TrySetCanceled();
            var waiting = new TaskCompletionSource<NfcResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Cancelling the token cancels only this request's task; if a tag already completed
            // it, TrySetCanceled does nothing.
            cancellationToken.Register(() => waiting.TrySetCanceled());
            payloadToWrite = payload;
            pending = waiting;
            return waiting.Task;
        }

        public void OnTagDiscovered(Intent intent)
        {
            var waiting = pending;
            // A request cancelled through its token stays in pending with a completed task, so
            // this check lets the next tag pass unused.
            if (waiting == null || waiting.Task.IsCompleted)
            {
                return;
            }

            pending = null;
            var tag = intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;
            if (payloadToWrite != null)
            {
                var ndef = Ndef.Get(tag);
                // The tag does not support NDEF, so the write reports failure without touching it.
                if (ndef == null)
                {
                    waiting.TrySetResult(new NfcResult { Success = false });
                    return;
                }

                ndef.Connect();
                ndef.WriteNdefMessage(new NdefMessage(NdefRecord.CreateTextRecord("en", payloadToWrite)));
                ndef.Close();
                waiting.TrySetResult(new NfcResult { Success = true, Data = payloadToWrite });
                return;
            }

            // With no NDEF messages or no records, text stays null and the read reports Success
            // false.
            var record = intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages)?.OfType<NdefMessage>()
                .SelectMany(m => m.GetRecords()).FirstOrDefault();
            var text = record == null ? null : ReadText(record);
            waiting.TrySetResult(new NfcResult { Success = text != null, Data = text });
        }

        /// <summary>A text record's payload is a status byte (language code length), the language code, then UTF-8 text.</summary>
        private static string ReadText(NdefRecord record)
        {
            var payload = record.GetPayload();
            if (payload.Length == 0)
            {
                return null;
            }

            // The low six bits of the status byte are the language code length. For example,
            // status 0x02 followed by "en" gives skip 3, and the text starts at byte 3.
            var skip = 1 + (payload[0] & 0x3f);
            return Encoding.UTF8.GetString(payload, skip, payload.Length - skip);
        }
    }
}
