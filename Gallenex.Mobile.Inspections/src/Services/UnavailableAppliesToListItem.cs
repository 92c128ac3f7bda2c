/*
 * Wraps an UnavailableAppliesTo value with its display text from Resources so it can serve as an
 * entry in a selectable list. The constructor picks the text and ToString returns it. Equality and
 * hashing use only the enum value, so an item built elsewhere matches the same choice in the
 * shared list. AppliesToList lazily builds one list of four items that leaves out
 * AllIndicatorsAssetAndBelow, which the constructor rejects.
 */
using static Gallenex.Mobile.Inspections.Model.IndicatorReading;
using System;
using System.Collections.Generic;

namespace Gallenex.Mobile.Inspections.Services
{
    public sealed class UnavailableAppliesToListItem
    {

        /// <summary>
        /// Throws ArgumentException for AllIndicatorsAssetAndBelow. An enum value with no named
        /// case, such as an out-of-range cast, falls to the default and gets the
        /// this-indicator-only text.
        /// </summary>
        public UnavailableAppliesToListItem(UnavailableAppliesTo appliesTo)
        {
            if (appliesTo == UnavailableAppliesTo.AllIndicatorsAssetAndBelow)
            {
                throw new ArgumentException(Resources.AllIndicatorsAssetAndBelowSupport,
                    nameof(appliesTo));
            }
            AppliesTo = appliesTo;
            string text;
            switch (appliesTo)
            {
                case UnavailableAppliesTo.AllIndicatorsForThisAsset:
                    text = Resources.AppliesToAllIndicatorsForThisAsset;
                    break;
                case UnavailableAppliesTo.AllIndicatorsOnThisChecksheet:
                    text = Resources.AppliesToAllIndicatorsOnThisChecksheet;
                    break;
                case UnavailableAppliesTo.ThisIndicatorOnly:
                    text = Resources.AppliesToThisIndicatorOnly;
                    break;
                case UnavailableAppliesTo.AllSelectedAssets:
                    text = Resources.AppliesToSelectedAssets;
                    break;
                case UnavailableAppliesTo.AllIndicatorsAssetAndBelow:
                    text = Resources.AllIndicatorsAssetAndBelowSupport;
                    break;
                default:
                    text = Resources.AppliesToThisIndicatorOnly;
                    break;
            }
            Text = text;
        }

        public UnavailableAppliesTo AppliesTo { get; set; }
        public string Text { get; set; }

        public override string ToString() => Text;

        /// <summary>
        /// Null or any object of another type gives false. Text is ignored, so two items with the
        /// same AppliesTo are equal whatever their text.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as UnavailableAppliesToListItem;
            return other != null && AppliesTo == other.AppliesTo;
        }

        public override int GetHashCode() => AppliesTo.GetHashCode();

        /// <summary>
        /// Built on the first read of AppliesToList and reused after that, so every caller gets the
        /// same List instance, in the order shown.
        /// </summary>
        private static readonly Lazy<List<UnavailableAppliesToListItem>> _appliesToList = new Lazy<List<UnavailableAppliesToListItem>>(() =>
            new List<UnavailableAppliesToListItem>()
            {
                new UnavailableAppliesToListItem(UnavailableAppliesTo.ThisIndicatorOnly),
                new UnavailableAppliesToListItem(UnavailableAppliesTo.AllIndicatorsForThisAsset),
                new UnavailableAppliesToListItem(UnavailableAppliesTo.AllIndicatorsOnThisChecksheet),
                new UnavailableAppliesToListItem(UnavailableAppliesTo.AllSelectedAssets)
            });

        public static List<UnavailableAppliesToListItem> AppliesToList => _appliesToList.Value;
    }
}
