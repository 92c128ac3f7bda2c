using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using FreshMvvm;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.PageModels
{
	/// <summary>
	/// Wraps a state for the picker; a null State is shown as the no-value entry.
	/// </summary>
	public sealed class IndicatorStatePageModel
	{
		public IndicatorStatePageModel(IndicatorState state)
		{
			this.State = state;
		}

		public IndicatorState State { get; private set; }

		public override string ToString()
		{
			return this.State?.StateName ?? Resources.PickerNoValue;
		}

		public bool Matches(double fValue)
		{
			// A null State or an unknown position never matches. Top matches any value at
			// or above the lower limit, and Bottom any value at or below the upper limit.
			// For example, with a lower limit of 10, the value 12 matches.
			switch (this.State?.Position)
			{
				case IndicatorState.StatePosition.Top:
					if (fValue >= this.State.RangeLowerLimit) return true;
					break;
				case IndicatorState.StatePosition.Middle:
					if (fValue >= this.State.RangeLowerLimit && fValue <= this.State.RangeUpperLimit) return true;
					break;
				case IndicatorState.StatePosition.Bottom:
					if (fValue <= this.State.RangeUpperLimit) return true;
					break;
			}

			return false;
		}
	}
}
