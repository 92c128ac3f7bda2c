/*
 * Wraps a lower-reading reason with its display text for a picker, and offers one shared, lazily
 * built list of the three reasons. Equality and hashing use only the reason, so a new item for the
 * same reason matches the list entry.
 */
using Gallenex.Mobile.Inspections.Model;
using System;
using System.Collections.Generic;

namespace Gallenex.Mobile.Inspections.PageModels
{
	public sealed class LowerReadingReasonListItem
	{
		public LowerReadingReasonListItem(IndicatorReading.LowerReadingReason? reason)
		{
			this.ReasonForLowerReading = reason;
			this.Text = LowerReadingReasonListItem.GetReasonResourceString(reason);
		}

		/// <summary>
		/// A null reason throws, so the constructor throws for null as well; any value not named in
		/// the switch gets the Not Specified text.
		/// </summary>
		public static string GetReasonResourceString(IndicatorReading.LowerReadingReason? reason)
		{
			if (reason == null) throw new ArgumentNullException(nameof(reason));

			switch (reason)
			{
				case IndicatorReading.LowerReadingReason.MeterRollOver:
					return Resources.LowerReadingReasonMeterRollOver;
				case IndicatorReading.LowerReadingReason.PreviousReadingIncorrect:
					return Resources.LowerReadingReasonPreviousReadingIncorrect;
				case IndicatorReading.LowerReadingReason.NotSpecified:
					return Resources.LowerReadingReasonNotSpecified;
				default:
					return Resources.LowerReadingReasonNotSpecified;
			}
		}


		public IndicatorReading.LowerReadingReason? ReasonForLowerReading { get; set; }

		public override string ToString()
		{
			return this.Text;
		}

		/// <summary>
		/// Text plays no part here, so changing it does not affect equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is LowerReadingReasonListItem reasonObjVal)
			{
				return this.ReasonForLowerReading.Equals(reasonObjVal.ReasonForLowerReading);
			}

			return false;
		}

		public override int GetHashCode()
		{
			return this.ReasonForLowerReading.GetHashCode();
		}

		public string Text { get; set; }

		/// <summary>
		/// Built once, on the first read of ReasonForLowerReadingList, and reused after that, in
		/// the order NotSpecified, MeterRollOver, PreviousReadingIncorrect.
		/// </summary>
		readonly static Lazy<LowerReadingReasonListItem[]> _reasonForLowerReadingList
				= new Lazy<LowerReadingReasonListItem[]>(() => new LowerReadingReasonListItem[]
				{
					new LowerReadingReasonListItem(IndicatorReading.LowerReadingReason.NotSpecified),
					new LowerReadingReasonListItem(IndicatorReading.LowerReadingReason.MeterRollOver),
					new LowerReadingReasonListItem(IndicatorReading.LowerReadingReason.PreviousReadingIncorrect)

				});

		public static IEnumerable<LowerReadingReasonListItem> ReasonForLowerReadingList
		{
			get { return _reasonForLowerReadingList.Value; }
		}
	}
}
