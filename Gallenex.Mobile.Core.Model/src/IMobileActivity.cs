/*
 * Read-only collection set and collector, plus a settable, nullable usage time in seconds.
 */
using SQLite;

namespace Gallenex.Mobile.Core.Model
{
	public interface IMobileActivity
	{
		DataCollectionSetBase CollectedForDataCollectionSetBase { get; }
		double? UsageTimeInSeconds { get; set; }
		Employee CollectedBy { get; }
	}
}
