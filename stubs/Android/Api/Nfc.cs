// Stand-in for Mono.Android's Android.Nfc: the device screen's `nfc <text>` brings a tag holding
// one NDEF text record near the phone and delivers it to the activity's OnNewIntent (action
// ActionNdefDiscovered, extras ExtraTag and ExtraNdefMessages), as foreground dispatch does. Writing
// through Ndef replaces the tag's message and the screen shows what was written.
using System;
using System.Linq;
using System.Text;
using Android.OS;

namespace Android.Nfc
{
    public sealed class NfcAdapter
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";
    }

    public sealed class NdefRecord
    {
        readonly byte[] payload;

        NdefRecord(byte[] payload) => this.payload = payload;

        public byte[] GetPayload() => (byte[])payload.Clone();

        public static NdefRecord CreateTextRecord(string languageCode, string text)
        {
            var language = Encoding.ASCII.GetBytes(languageCode ?? "en");
            var body = Encoding.UTF8.GetBytes(text ?? string.Empty);
            return new NdefRecord(new[] { (byte)language.Length }.Concat(language).Concat(body).ToArray());
        }

        /// <summary>What the record says, for the screen: the text of the text record.</summary>
        internal string Text => Encoding.UTF8.GetString(payload, 1 + (payload[0] & 0x3f), payload.Length - 1 - (payload[0] & 0x3f));
    }

    public sealed class NdefMessage : IParcelable
    {
        readonly NdefRecord[] records;

        public NdefMessage(NdefRecord[] records) => this.records = records ?? throw new ArgumentNullException(nameof(records));

        public NdefMessage(NdefRecord record, params NdefRecord[] records) : this(new[] { record }.Concat(records).ToArray()) { }

        public NdefRecord[] GetRecords() => (NdefRecord[])records.Clone();

        internal string Text => string.Join(" | ", records.Select(r => r.Text));
    }

    public sealed class Tag : IParcelable
    {
        internal Tag(NdefMessage message) => Message = message;

        internal NdefMessage Message { get; set; }

        /// <summary>Raised when an app writes a message to the tag.</summary>
        internal event Action<Tag> Written;

        internal void SendWritten() => Written?.Invoke(this);
    }
}

namespace Android.Nfc.Tech
{
    public sealed class Ndef
    {
        readonly Tag tag;

        Ndef(Tag tag) => this.tag = tag;

        public static Ndef Get(Tag tag) => tag == null ? null : new Ndef(tag);

        public bool IsConnected { get; private set; }

        public void Connect() => IsConnected = true;

        public void Close() => IsConnected = false;

        public void WriteNdefMessage(NdefMessage msg)
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException("Not connected");
            }

            tag.Message = msg ?? throw new ArgumentNullException(nameof(msg));
            tag.SendWritten();
        }
    }
}
