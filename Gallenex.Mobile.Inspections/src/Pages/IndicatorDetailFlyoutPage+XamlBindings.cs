/*
 * Exposes the page's binding context, read as an IndicatorReadingInstructionPageModel, through
 * flat members so each bound value can be read, written and tracked without walking the object
 * path at every use. Each binding is a tuple property. Its first element is the value reached by
 * null-conditional steps, or the type default, and its second element tells whether every object
 * on the path was non-null. A matching Set method writes back only when that same path check
 * passes, and Source and Node properties return the objects along each path, root first.
 */
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.PageModels;

namespace Gallenex.Mobile.Inspections.Pages
{
    using Core.Collections;
    using Core.Interfaces;

    public partial class IndicatorDetailFlyoutPage : BaseInspectionsPage
    {
        #region Xaml Bindings

        /// <summary>
        /// Example: a context whose CardsLayout is null gives (false, false), while a CardsLayout
        /// with TitleExpanded false gives (false, true). Only the second element tells an
        /// unresolved path from a real false.
        /// </summary>
        public (bool TitleExpanded, bool TitleExpandedSet) _titleExpanded =>
            (((IndicatorReadingInstructionPageModel)this.BindingContext)?.CardsLayout?.TitleExpanded ?? default,
                (IndicatorReadingInstructionPageModel)this.BindingContext != null &&
                ((IndicatorReadingInstructionPageModel)this.BindingContext)?.CardsLayout != null);

        /// <summary>
        /// Writes through to CardsLayout.TitleExpanded. When the context or CardsLayout is missing,
        /// the value is dropped without an error.
        /// </summary>
        public void SetTitleExpanded(bool value)
        {
            // The explicit cast passes a null context through as null but throws if the context
            // holds any other type. Only the null case is guarded, here and in every other binding
            // member.
            if ((IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.CardsLayout != null)
                ((IndicatorReadingInstructionPageModel)this.BindingContext).CardsLayout.TitleExpanded = value;
        }

        /// <summary>
        /// Root of the TitleExpanded path, the binding context itself. It is null when no context
        /// is set and does not throw in that case.
        /// </summary>
        public object _titleExpandedSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);
        /// <summary>
        /// Uses plain member access, unlike the tuple property, so it throws when the context is
        /// null. Read it only after _titleExpanded reports its path as set.
        /// </summary>
        public object _titleExpandedNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).CardsLayout;

        /// <summary>
        /// For a string the fallback is null, so (null, true) means the indicator exists but has no
        /// name, and (null, false) means some link on the path is missing.
        /// </summary>
        public (string IndicatorName, bool IndicatorNameSet) _indicatorName =>
            (((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead?.IndicatorName ?? default,
                (IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null);

        /// <summary>
        /// Assigns the name only when context, Item and IndicatorToRead are all non-null, the same
        /// three links the flag in _indicatorName checks.
        /// </summary>
        public void SetIndicatorName(string value)
        {
            if ((IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null)
                ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead.IndicatorName = value;
        }

        /// <summary>
        /// The IndicatorName path has three nodes, from the context through Item to
        /// IndicatorToRead, which owns the property.
        /// </summary>
        public object _indicatorNameSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);
        /// <summary>
        /// Throws when the context is null.
        /// </summary>
        public object _indicatorNameItemNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item;
        /// <summary>
        /// Throws when the context or Item is null. The flag of _indicatorName is true exactly when
        /// this node is reachable and non-null.
        /// </summary>
        public object _indicatorNameNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead;

        /// <summary>
        /// Has no Set method, so this class never writes NumberAndTitle. The flag needs four
        /// non-null links, ending at ParentAsset.
        /// </summary>
        public (string ParentAssetNumberAndTitle, bool ParentAssetNumberAndTitleSet) _parentAsset_NumberAndTitle =>
            (((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead?.ParentAsset?.NumberAndTitle ?? default,
                (IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead?.ParentAsset != null);
        /// <summary>
        /// First of four nodes on the NumberAndTitle path. Only this one is safe to read with no
        /// context.
        /// </summary>
        public object _parentAsset_NumberAndTitleSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);
        /// <summary>
        /// Throws when the context is null.
        /// </summary>
        public object _parentAsset_NumberAndTitleItemNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item;
        /// <summary>
        /// Throws when the context or Item is null.
        /// </summary>
        public object _parentAsset_NumberAndTitleIndicatorNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead;
        /// <summary>
        /// Deepest node, which owns NumberAndTitle. It throws if any of the three links before it
        /// is null.
        /// </summary>
        public object _parentAsset_NumberAndTitleNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead.ParentAsset;

        /// <summary>
        /// Reads straight off the context, so the flag depends on the context alone. Example: no
        /// context gives (null, false).
        /// </summary>
        public (string SequenceFormatted, bool SequenceFormattedSet) _sequenceFormatted =>
            (((IndicatorReadingInstructionPageModel) this.BindingContext)?.SequenceFormatted ?? default,
                (IndicatorReadingInstructionPageModel) this.BindingContext != null);

        /// <summary>
        /// The only node of this one-step path, equal to the context.
        /// </summary>
        public object _sequenceFormattedSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);

        /// <summary>
        /// Same shape as _titleExpanded, reading CoReqExpanded from CardsLayout. Example: a context
        /// with no CardsLayout gives (false, false).
        /// </summary>
        public (bool CoReqExpanded, bool CoReqExpandedSet) _coReqExpanded =>
            (((IndicatorReadingInstructionPageModel)this.BindingContext)?.CardsLayout?.CoReqExpanded ?? default,
                (IndicatorReadingInstructionPageModel)this.BindingContext != null &&
                ((IndicatorReadingInstructionPageModel)this.BindingContext)?.CardsLayout != null);

        /// <summary>
        /// Writes CardsLayout.CoReqExpanded, guarded by the same two checks as the read flag.
        /// </summary>
        public void SetCoReqExpanded(bool value)
        {
            if ((IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.CardsLayout != null)
                ((IndicatorReadingInstructionPageModel)this.BindingContext).CardsLayout.CoReqExpanded = value;
        }

        /// <summary>
        /// Root of the CoReqExpanded path. It may be null.
        /// </summary>
        public object _coReqExpandedSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);
        /// <summary>
        /// Throws when the context is null, so check the flag of _coReqExpanded first.
        /// </summary>
        public object _coReqExpandedNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).CardsLayout;

        /// <summary>
        /// Has no Set method. A missing Item or IndicatorToRead gives (false, false), the same
        /// first element as a real false.
        /// </summary>
        public (bool HasCollectionRequirements, bool HasCollectionRequirementsSet) _hasCollectionRequirements =>
            (((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead?.HasCollectionRequirements ?? default,
                (IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null);

        /// <summary>
        /// First node of the HasCollectionRequirements path.
        /// </summary>
        public object _hasCollectionRequirementsSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);
        /// <summary>
        /// Throws when the context is null.
        /// </summary>
        public object _hasCollectionRequirementsItemNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item;
        /// <summary>
        /// Throws when the context or Item is null.
        /// </summary>
        public object _hasCollectionRequirementsNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead;

        /// <summary>
        /// The fallback is the Height element of a defaulted tuple, which is null for bool?. A
        /// resolved path whose Height is itself null also gives null, so the flag alone separates
        /// (null, false) from (null, true).
        /// </summary>
        public (bool? Height, bool HeightSet) _height => (((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead?.Height ?? default((bool? Height, bool HeightSet)).Height,
            (IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null);

        /// <summary>
        /// Passing null clears Height on IndicatorToRead, provided all three links resolve.
        /// </summary>
        public void SetHeight(bool? value)
        {
            if ((IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null)
                ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead.Height = value;
        }

        /// <summary>
        /// Root of the Height path.
        /// </summary>
        public object _heightSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);
        /// <summary>
        /// Throws when the context is null.
        /// </summary>
        public object _heightItemNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item;
        /// <summary>
        /// Throws when the context or Item is null.
        /// </summary>
        public object _heightNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead;

        /// <summary>
        /// Follows the same nullable pattern as _height. An unresolved path and an unset
        /// ConfinedSpace both give a null value.
        /// </summary>
        public (bool? ConfinedSpace, bool ConfinedSpaceSet) _confinedSpace =>
            (((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead?.ConfinedSpace ?? default((bool? ConfinedSpace, bool ConfinedSpaceSet)).ConfinedSpace,
                (IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null);

        /// <summary>
        /// Forwards null as well as true or false to ConfinedSpace when the path resolves.
        /// </summary>
        public void SetConfinedSpace(bool? value)
        {
            if ((IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null)
                ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead.ConfinedSpace = value;
        }

        /// <summary>
        /// Root of the ConfinedSpace path.
        /// </summary>
        public object _confinedSpaceSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);
        /// <summary>
        /// Throws when the context is null.
        /// </summary>
        public object _confinedSpaceItemNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item;
        /// <summary>
        /// Throws when the context or Item is null.
        /// </summary>
        public object _confinedSpaceNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead;

        /// <summary>
        /// Like the other bindings, the second element, SpecialEquipmentSet, holds whether the
        /// path was resolved, not an equipment value.
        /// </summary>
        public (bool? SpecialEquipment, bool SpecialEquipmentSet) _indicatorSpecialEquipment =>
            (((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead?.SpecialEquipment ?? default((bool? SpecialEquipment, bool SpecialEquipmentSet)).SpecialEquipment,
                (IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null);

        /// <summary>
        /// Writes IndicatorToRead.SpecialEquipment under the same three-link guard as the read
        /// flag.
        /// </summary>
        public void SetIndicatorSpecialEquipment(bool? value)
        {
            if ((IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null)
                ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead.SpecialEquipment = value;
        }

        /// <summary>
        /// Root of the SpecialEquipment path.
        /// </summary>
        public object _indicatorSpecialEquipmentSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);
        /// <summary>
        /// Throws when the context is null.
        /// </summary>
        public object _indicatorSpecialEquipmentItemNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item;
        /// <summary>
        /// Throws when the context or Item is null.
        /// </summary>
        public object _indicatorSpecialEquipmentNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead;

        /// <summary>
        /// The second element, RemovalOfComponentsSet, is the path-resolved flag; whether
        /// removal is required comes from the first element.
        /// </summary>
        public (bool? RemovalOfComponents, bool RemovalOfComponentsSet) _removalOfComponentsRequired =>
            (((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead?.RemovalOfComponents ?? default((bool? RemovalOfComponents, bool RemovalOfComponentsSet)).RemovalOfComponents,
                (IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null);

        /// <summary>
        /// Writes the RemovalOfComponents property of IndicatorToRead. A null value is forwarded
        /// unchanged.
        /// </summary>
        public void SetRemovalOfComponentsRequired(bool? value)
        {
            if ((IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null)
                ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead.RemovalOfComponents = value;
        }

        /// <summary>
        /// Root of the RemovalOfComponents path.
        /// </summary>
        public object _removalOfComponentsRequiredSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);
        /// <summary>
        /// Throws when the context is null.
        /// </summary>
        public object _removalOfComponentsRequiredItemNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item;
        /// <summary>
        /// Throws when the context or Item is null.
        /// </summary>
        public object _removalOfComponentsRequiredNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead;

        /// <summary>
        /// The value is null when the path is unresolved or when RemovalOfCoveringLayer is itself
        /// unset. The second element tells which.
        /// </summary>
        public (bool? RemovalOfCoveringLayer, bool RemovalOfCoveringLayerSet) _removalOfCoveringLayerRequired =>
            (((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead?.RemovalOfCoveringLayer ?? default((bool? RemovalOfCoveringLayer, bool RemovalOfCoveringLayerSet)).RemovalOfCoveringLayer,
                (IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null);

        /// <summary>
        /// Writes RemovalOfCoveringLayer only when context, Item and IndicatorToRead are all
        /// present.
        /// </summary>
        public void SetRemovalOfCoveringLayerRequired(bool? value)
        {
            if ((IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null)
                ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead.RemovalOfCoveringLayer = value;
        }

        /// <summary>
        /// Root of the RemovalOfCoveringLayer path.
        /// </summary>
        public object _removalOfCoveringLayerRequiredSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);
        /// <summary>
        /// Throws when the context is null.
        /// </summary>
        public object _removalOfCoveringLayerRequiredItemNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item;
        /// <summary>
        /// Throws when the context or Item is null.
        /// </summary>
        public object _removalOfCoveringLayerRequiredNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead;

        /// <summary>
        /// Follows the same nullable pattern, reading RemovalOfCoating from IndicatorToRead.
        /// </summary>
        public (bool? RemovalOfCoating, bool RemovalOfCoatingSet) _removalOfCoatingRequired =>
            (((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead?.RemovalOfCoating ?? default((bool? RemovalOfCoating, bool RemovalOfCoatingSet)).RemovalOfCoating,
                (IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null);

        /// <summary>
        /// Writes RemovalOfCoating when the path resolves and otherwise does nothing.
        /// </summary>
        public void SetRemovalOfCoatingRequired(bool? value)
        {
            if ((IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null)
                ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead.RemovalOfCoating = value;
        }

        /// <summary>
        /// Root of the RemovalOfCoating path.
        /// </summary>
        public object _removalOfCoatingRequiredSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);
        /// <summary>
        /// Throws when the context is null.
        /// </summary>
        public object _removalOfCoatingRequiredItemNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item;
        /// <summary>
        /// Throws when the context or Item is null.
        /// </summary>
        public object _removalOfCoatingRequiredNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead;

        /// <summary>
        /// The second element, SpecialCleaningSet, is the path-resolved flag and not a
        /// cleaning value.
        /// </summary>
        public (bool? SpecialCleaning, bool SpecialCleaningSet) _indicatorSpecialCleaning =>
            (((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead?.SpecialCleaning ?? default((bool? SpecialCleaning, bool SpecialCleaningSet)).SpecialCleaning,
                (IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null);

        /// <summary>
        /// Writes IndicatorToRead.SpecialCleaning under the three-link guard. A null value is
        /// forwarded.
        /// </summary>
        public void SetIndicatorSpecialCleaning(bool? value)
        {
            if ((IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.IndicatorToRead != null)
                ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead.SpecialCleaning = value;
        }

        /// <summary>
        /// Root of the SpecialCleaning path.
        /// </summary>
        public object _indicatorSpecialCleaningSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);
        /// <summary>
        /// Throws when the context is null.
        /// </summary>
        public object _indicatorSpecialCleaningItemNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item;
        /// <summary>
        /// Throws when the context or Item is null.
        /// </summary>
        public object _indicatorSpecialCleaningNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.IndicatorToRead;

        /// <summary>
        /// AssetUnavailable lives on Item rather than IndicatorToRead. The path has only two links,
        /// so a null IndicatorToRead does not affect this flag.
        /// </summary>
        public (bool? AssetUnavailable, bool AssetUnavailableSet) _assetUnavailableToAddReading =>
            (((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item?.AssetUnavailable ?? default((bool? AssetUnavailable, bool AssetUnavailableSet)).AssetUnavailable,
                (IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null);

        /// <summary>
        /// Needs only the context and Item to be non-null before writing AssetUnavailable.
        /// </summary>
        public void SetAssetUnavailableToAddReading(bool? value)
        {
            if ((IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.Item != null)
                ((IndicatorReadingInstructionPageModel)this.BindingContext).Item.AssetUnavailable = value;
        }

        /// <summary>
        /// Root of the AssetUnavailable path.
        /// </summary>
        public object _assetUnavailableToAddReadingSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);
        /// <summary>
        /// Owner of AssetUnavailable. It throws when the context is null.
        /// </summary>
        public object _assetUnavailableToAddReadingNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).Item;

        /// <summary>
        /// The null-conditional access already yields a bool?, so no fallback is applied. Example:
        /// no context gives (null, false).
        /// </summary>
        public (bool? HasMultipleMeasurementPoints, bool HasMultipleMeasurementPointsSet) _hasMultipleMeasurementPoints =>
                (((IndicatorReadingInstructionPageModel)this.BindingContext)?.HasMultipleMeasurementPoints,
                    (IndicatorReadingInstructionPageModel)this.BindingContext != null);

        /// <summary>
        /// Single node of this path, equal to the context.
        /// </summary>
        public object _hasMultipleMeasurementPointsSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);

        /// <summary>
        /// Has no Set method. A missing context gives (false, false).
        /// </summary>
        public (bool EnterMeasurementPointsVisible, bool EnterMeasurementPointsVisibleSet) _enterMeasurementPointsVisible =>
                (((IndicatorReadingInstructionPageModel)this.BindingContext)?.EnterMeasurementPointsVisible ?? default,
                    (IndicatorReadingInstructionPageModel)this.BindingContext != null);

        /// <summary>
        /// Single node, the context.
        /// </summary>
        public object _enterMeasurementPointsVisibleSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);

        /// <summary>
        /// The fallback for the collection is null. A context whose collection is null gives (null,
        /// true).
        /// </summary>
        public (ObservableRangeCollection<MeasurementPointReadingPageModel> MeasurementPointReadings, bool MeasurementPointReadingsSet) _measurementPointReadings =>
                (((IndicatorReadingInstructionPageModel)this.BindingContext)?.MeasurementPointReadings ?? default,
                    (IndicatorReadingInstructionPageModel)this.BindingContext != null);

        /// <summary>
        /// Replaces the whole collection on the page model rather than changing its items. A null
        /// argument is passed on to the model as is, as long as a context exists.
        /// </summary>
        public void SetMeasurementPointReadings(ObservableRangeCollection<MeasurementPointReadingPageModel> value)
        {
            if ((IndicatorReadingInstructionPageModel)this.BindingContext != null)
                ((IndicatorReadingInstructionPageModel)this.BindingContext).MeasurementPointReadings = value;
        }

        /// <summary>
        /// Single node of the MeasurementPointReadings path.
        /// </summary>
        public object _measurementPointReadingsSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);

        /// <summary>
        /// Has no Set method, so this class only reads the command. A missing context gives (null,
        /// false).
        /// </summary>
        public (IAsyncCommand AddMeasurementPointClickedCommand,
                bool AddMeasurementPointClickedCommandSet) _addMeasurementPointClickedCommand =>
                (((IndicatorReadingInstructionPageModel)this.BindingContext)?.AddMeasurementPointClickedCommand ?? default,
                    (IndicatorReadingInstructionPageModel)this.BindingContext != null);

        /// <summary>
        /// Single node, the context.
        /// </summary>
        public object _addMeasurementPointClickedCommandSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);

        /// <summary>
        /// Reads AssetExpanded from CardsLayout. Example: a context with a null CardsLayout gives
        /// (false, false).
        /// </summary>
        public (bool AssetExpanded, bool AssetExpandedSet) _assetExpanded =>
            (((IndicatorReadingInstructionPageModel)this.BindingContext)?.CardsLayout?.AssetExpanded ?? default,
                (IndicatorReadingInstructionPageModel)this.BindingContext != null &&
                ((IndicatorReadingInstructionPageModel)this.BindingContext)?.CardsLayout != null);

        /// <summary>
        /// Writes AssetExpanded only when CardsLayout exists.
        /// </summary>
        public void SetAssetExpanded(bool value)
        {
            if ((IndicatorReadingInstructionPageModel)this.BindingContext != null && ((IndicatorReadingInstructionPageModel)this.BindingContext)?.CardsLayout != null)
                ((IndicatorReadingInstructionPageModel)this.BindingContext).CardsLayout.AssetExpanded = value;
        }

        /// <summary>
        /// Root of the AssetExpanded path.
        /// </summary>
        public object _assetExpandedSource => ((IndicatorReadingInstructionPageModel)this.BindingContext);
        /// <summary>
        /// Throws when the context is null.
        /// </summary>
        public object _assetExpandedNode => ((IndicatorReadingInstructionPageModel)this.BindingContext).CardsLayout;

        #endregion

        /// <summary>
        /// Reads IndicatorDetailPageRef's binding context rather than this page's. It uses a type
        /// test instead of a cast, so a context of any other type, or none, gives (null, false)
        /// instead of throwing. IndicatorDetailPageRef itself must be non-null, because its
        /// BindingContext is read with plain access.
        /// </summary>
        public (IndicatorReadingInstructionPageModel IndicatorReadingInstructionPageModel,
            bool IndicatorReadingInstructionPageModelSet) _indicatorDetailPageRef =>
            (this.IndicatorDetailPageRef.BindingContext is IndicatorReadingInstructionPageModel
                 ? (IndicatorReadingInstructionPageModel) this.IndicatorDetailPageRef.BindingContext
                 : default,
                this.IndicatorDetailPageRef.BindingContext is IndicatorReadingInstructionPageModel);
    }
}
