// Stand-in for Mono.Android's Android.Nfc: the device screen's `nfc <text>` brings a tag holding
// one NDEF text record near the phone and delivers it to the activity's OnNewIntent (action
// ActionNdefDiscovered, extras ExtraTag and ExtraNdefMessages), as foreground dispatch does. Writing
// through Ndef replaces the tag's message and the screen shows what was written.
using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Nfc
{
    public sealed class NfcAdapter
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";
        public const string ExtraId = "android.nfc.extra.ID";

        static readonly NfcAdapter Default = new NfcAdapter();

        public static NfcAdapter GetDefaultAdapter(Context context) => Default;

        public bool IsEnabled => true;

        /// <summary>Tags go to the running activity's OnNewIntent whether or not this was called.</summary>
        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists) { }

        public void DisableForegroundDispatch(Activity activity) { }
    }

    public sealed class NdefRecord
    {
        public const short TnfEmpty = 0;
        public const short TnfWellKnown = 1;
        public const short TnfMimeMedia = 2;
        public const short TnfAbsoluteUri = 3;
        public const short TnfExternalType = 4;
        public static readonly byte[] RtdText = { 0x54 };
        public static readonly byte[] RtdUri = { 0x55 };

        readonly byte[] type, id, payload;

        public NdefRecord(short tnf, byte[] type, byte[] id, byte[] payload)
        {
            Tnf = tnf;
            this.type = type ?? new byte[0];
            this.id = id ?? new byte[0];
            this.payload = payload ?? new byte[0];
        }

        public short Tnf { get; }
        public byte[] GetTypeInfo() => (byte[])type.Clone();
        public byte[] GetId() => (byte[])id.Clone();
        public byte[] GetPayload() => (byte[])payload.Clone();

        public static NdefRecord CreateTextRecord(string languageCode, string text)
        {
            var language = Encoding.ASCII.GetBytes(languageCode ?? "en");
            var body = Encoding.UTF8.GetBytes(text ?? string.Empty);
            return new NdefRecord(TnfWellKnown, RtdText, null, new[] { (byte)language.Length }.Concat(language).Concat(body).ToArray());
        }

        public static NdefRecord CreateMime(string mimeType, byte[] mimeData) => new NdefRecord(TnfMimeMedia, Encoding.ASCII.GetBytes(mimeType), null, mimeData);

        public static NdefRecord CreateUri(string uriString) => new NdefRecord(TnfAbsoluteUri, Encoding.UTF8.GetBytes(uriString), null, null);

        /// <summary>What the record says, for the screen: text of a text record, else the payload as UTF-8.</summary>
        internal string Text => Tnf == TnfWellKnown && type.SequenceEqual(RtdText) && payload.Length > 0
            ? Encoding.UTF8.GetString(payload, 1 + (payload[0] & 0x3f), payload.Length - 1 - (payload[0] & 0x3f))
            : Tnf == TnfAbsoluteUri ? Encoding.UTF8.GetString(type) : Encoding.UTF8.GetString(payload);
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
        readonly byte[] id;

        internal Tag(byte[] id, NdefMessage message)
        {
            this.id = id;
            Message = message;
        }

        internal NdefMessage Message { get; set; }

        /// <summary>Raised when an app writes a message to the tag.</summary>
        internal event Action<Tag> Written;

        internal void SendWritten() => Written?.Invoke(this);

        public byte[] GetId() => (byte[])id.Clone();

        public string[] GetTechList() => new[] { "android.nfc.tech.Ndef" };
    }
}

namespace Android.Nfc.Tech
{
    public sealed class Ndef
    {
        readonly Tag tag;

        Ndef(Tag tag) => this.tag = tag;

        public static Ndef Get(Tag tag) => tag == null ? null : new Ndef(tag);

        public Tag Tag => tag;
        public bool IsConnected { get; private set; }
        public bool IsWritable => true;
        public int MaxSize => 8192;
        public NdefMessage CachedNdefMessage => tag.Message;
        public NdefMessage NdefMessage => tag.Message;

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
