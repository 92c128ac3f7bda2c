/*
 * SQLite table TimeCounter holding one nullable elapsed-time value; JSON serialization is opt-in.
 */
using Newtonsoft.Json;
using SQLite;

namespace Gallenex.Mobile.Core.Model.Portable
{
	[JsonObject(MemberSerialization.OptIn)]
	[Table( "TimeCounter" )]
	public  sealed class TimeCounter 
	{
		public double? TimeElapsed { get; set; }
	}
}
