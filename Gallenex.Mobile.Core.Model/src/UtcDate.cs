/*
 * Wraps a UTC DateTime and serializes it under the data contract name UTC with only its date,
 * yyyy-MM-dd in invariant culture; non-UTC input throws.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Gallenex.Mobile.Core.Model
{
	[DataContract(Name = "UTC", Namespace = "")]
	public sealed class UtcDate
	{
		readonly DateTime _wrapped;

		public UtcDate(DateTime dateToWrap)
		{
			if (dateToWrap.Kind != DateTimeKind.Utc)
				throw new ArgumentOutOfRangeException("dateToWrap", "Must be a UTC DateTime");
			_wrapped = dateToWrap;
		}
		[DataMember(EmitDefaultValue=false)]
		public string Standard
		{
			get { return _wrapped.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }
			// No-op setter: assigned values are ignored.
			set { }
		}
	}
}
