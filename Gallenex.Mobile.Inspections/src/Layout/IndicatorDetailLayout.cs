/*
 * Stores one employee's expand/collapse state for the indicator detail screen's sections as a
 * SQLite row keyed by employee ID. The nested measurement-point layout is kept in a text column,
 * and the PropertyChanged attribute adds change notification to the properties.
 */
using System;
using PropertyChanged;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Layout
{
    [Table("IndicatorDetailLayout"), AddINotifyPropertyChangedInterface]
    public sealed class IndicatorDetailLayout
    {
        [PrimaryKey]
        public Guid? EmployeeID { get; set; }

        public bool TitleExpanded { get; set; }
        public bool CoReqExpanded { get; set; }
        public bool UnavailableAssetExpanded { get; set; }
        public bool BarcodeEnforcExpanded { get; set; }
        public bool EnterExpanded { get; set; }
        public bool InstructionExpanded { get; set; }
        public bool PrevReadExpanded { get; set; }
        public bool AssetExpanded { get; set; }
        public bool ParentAssetExpanded { get; set; }

        /// <summary>
        /// TextBlob keeps this object out of the table and serializes it into
        /// MeasurementPointsLayoutBlobbed, so that string must stay public and settable;
        /// SQLiteNetExtensions' child-aware read/write calls fill and save it.
        /// </summary>
        [TextBlob(nameof(MeasurementPointsLayoutBlobbed))]
        public MeasurementPointsLayout MeasurementPointsLayout { get; set; }
        public string MeasurementPointsLayoutBlobbed { get; set; }
    }
}
