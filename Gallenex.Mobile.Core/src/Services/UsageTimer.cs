using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model.Portable;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>
    /// Counts the time the app runs, from construction, kept in the one row of table TimeCounter so it survives
    /// restarts.
    /// </summary>
    public class UsageTimer : IUsageTimer
    {
        private readonly ISQLiteInstance sql;
        private readonly Stopwatch running = Stopwatch.StartNew();
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

        public UsageTimer(ISQLiteInstance sql)
        {
            this.sql = sql;
        }

        public async Task<double?> GetAccumulatedTimeAsync()
        {
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                // The running time is moved into the stored row, so it is counted once even if the app ends now.
                var total = ((await sql.GetFirstResult<TimeCounter>().ConfigureAwait(false))?.TimeElapsed ?? 0)
                    + running.Elapsed.TotalSeconds;
                await Store(total).ConfigureAwait(false);
                return total;
            }
            finally
            {
                gate.Release();
            }
        }

        public async Task ClearAccumulatedTimeAsync()
        {
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                await Store(0).ConfigureAwait(false);
            }
            finally
            {
                gate.Release();
            }
        }

        private async Task Store(double seconds)
        {
            running.Restart();
            await sql.DeleteAll<TimeCounter>().ConfigureAwait(false);
            await sql.Insert(new TimeCounter { TimeElapsed = seconds }).ConfigureAwait(false);
        }
    }
}
