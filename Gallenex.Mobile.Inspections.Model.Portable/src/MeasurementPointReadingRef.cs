/*
 * Wraps a MeasurementPointReading, or just its Guid, in a typed persistent reference mapped to the
 * MeasurementPointReading table. The implicit conversions let either form be assigned wherever
 * this reference type is expected.
 */
namespace Gallenex.Mobile.Inspections.Model
{
    [SQLite.TableAttribute("MeasurementPointReading")]
    [System.Runtime.Serialization.DataContract(Namespace = "")]
    [Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public sealed class MeasurementPointReadingRef : Gallenex.Mobile.Core.Model.PersistentReference<Gallenex.Mobile.Inspections.Model.MeasurementPointReading> {
        /// <summary>
        /// A null reading becomes a null reference, not a wrapper around nothing.
        /// </summary>
        public static implicit operator Gallenex.Mobile.Inspections.Model.MeasurementPointReadingRef(Gallenex.Mobile.Inspections.Model.MeasurementPointReading from) { return from == null ? null : new Gallenex.Mobile.Inspections.Model.MeasurementPointReadingRef(from); }
        /// <summary>
        /// Guid is a value type, so this conversion always builds a new reference.
        /// </summary>
        public static implicit operator Gallenex.Mobile.Inspections.Model.MeasurementPointReadingRef(System.Guid from) { return new Gallenex.Mobile.Inspections.Model.MeasurementPointReadingRef(from); }
        public MeasurementPointReadingRef() { }
        public MeasurementPointReadingRef(Gallenex.Mobile.Inspections.Model.MeasurementPointReading mpr) : base(mpr) { }
        /// <summary>
        /// The Guid, made nullable, routes to the identifier constructor of the base reference.
        /// </summary>
        public MeasurementPointReadingRef(System.Guid universalID) : base(universalID) { }
    }
}
