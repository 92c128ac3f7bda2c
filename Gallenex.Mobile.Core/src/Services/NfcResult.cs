using System;
using System.Threading.Tasks;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>The outcome of reading or writing an NFC tag.</summary>
    public class NfcResult
    {
        public bool Success { get; set; }

        /// <summary>The text read from the tag, or the text written.</summary>
        public string Data { get; set; }
    }

    /// <summary>Navigation data of the core's NFC read page: what to do with the result.</summary>
    public class NfcReadPageModelData
    {
        public Func<NfcResult, Task> PostProcessFxn { get; set; }
    }

    /// <summary>Navigation data of the core's NFC write page: the text to write and what to do with the result.</summary>
    public class NfcWritePageModelData
    {
        public string Payload { get; set; }

        public Func<NfcResult, Task> PostProcessFxn { get; set; }
    }
}
