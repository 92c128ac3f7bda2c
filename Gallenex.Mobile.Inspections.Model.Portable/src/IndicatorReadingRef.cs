/*
 * Wraps an IndicatorReading, or only its Guid, in a typed persistent reference mapped to the
 * IndicatorReading table with opt-in JSON. The implicit conversions let either an entity or a Guid
 * be assigned wherever this reference type is expected.
 */
namespace Gallenex.Mobile.Inspections.Model
{
    [SQLite.TableAttribute("IndicatorReading")]
    [System.Runtime.Serialization.DataContract(Namespace = "")]
    [Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public sealed class IndicatorReadingRef : Gallenex.Mobile.Core.Model.PersistentReference<Gallenex.Mobile.Inspections.Model.IndicatorReading> {
        /// <summary>
        /// A null reading converts to a null reference rather than to an empty wrapper.
        /// </summary>
        public static implicit operator Gallenex.Mobile.Inspections.Model.IndicatorReadingRef(Gallenex.Mobile.Inspections.Model.IndicatorReading from) { return from == null ? null : new Gallenex.Mobile.Inspections.Model.IndicatorReadingRef(from); }
        /// <summary>
        /// Guid is a value type, so this conversion always yields a new reference.
        /// </summary>
        public static implicit operator Gallenex.Mobile.Inspections.Model.IndicatorReadingRef(System.Guid from) { return new Gallenex.Mobile.Inspections.Model.IndicatorReadingRef(from); }
        public IndicatorReadingRef() { }
        public IndicatorReadingRef(Gallenex.Mobile.Inspections.Model.IndicatorReading ir) : base(ir) { }
        /// <summary>
        /// The Guid selects the base constructor taking a nullable Guid instead of the one taking
        /// an entity.
        /// </summary>
        public IndicatorReadingRef(System.Guid universalID) : base(universalID) { }
    }
}
