/*
 * Wraps a UTC DateTime under the data contract name UTC; Standard gives the date and time to whole
 * seconds with a literal T separator and a Z suffix, in invariant culture, and a non-UTC Kind
 * throws.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Gallenex.Mobile.Core.Model
{
	[DataContract(Name = "UTC", Namespace = "")]
	public sealed class UtcDateTime
	{
		readonly DateTime _wrapped;

		public UtcDateTime(DateTime dateToWrap)
		{
			if (dateToWrap.Kind != DateTimeKind.Utc)
				throw new ArgumentOutOfRangeException("dateToWrap", "Must be a UTC DateTime");
			_wrapped = dateToWrap;
		}
		[DataMember(EmitDefaultValue=false)]
		public string Standard
		{
			get { return _wrapped.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture); }
			// Setter ignores input; the format drops fractional seconds.
			set { }
		}
	}
}
