using System;

namespace Gallenex.Mobile.Core.Controls
{
    /// <summary>
    /// Raises a flag for the lifetime of a using block: <c>set</c> runs now, <c>reset</c> on Dispose (once), so the flag
    /// is lowered on every exit, early returns and exceptions included.
    /// </summary>
    public sealed class FlagMaintainer : IDisposable
    {
        private Func<bool> reset;

        public FlagMaintainer(Func<bool> set, Func<bool> reset)
        {
            this.reset = reset;
            set?.Invoke();
        }

        public void Dispose()
        {
            var toRun = reset;
            reset = null;
            toRun?.Invoke();
        }
    }
}
