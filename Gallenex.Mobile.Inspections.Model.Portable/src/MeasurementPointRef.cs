/*
 * Typed persistent reference to a MeasurementPoint, mapped to the MeasurementPoint table and built
 * from either the entity or its Guid. The implicit conversions allow assigning either one
 * directly.
 */
namespace Gallenex.Mobile.Inspections.Model
{
    [SQLite.TableAttribute("MeasurementPoint")]
    [System.Runtime.Serialization.DataContract(Namespace = "")]
    [Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public sealed class MeasurementPointRef : Gallenex.Mobile.Core.Model.PersistentReference<Gallenex.Mobile.Inspections.Model.MeasurementPoint> {
        /// <summary>
        /// Null in gives null out, so a missing point stays a missing reference.
        /// </summary>
        public static implicit operator Gallenex.Mobile.Inspections.Model.MeasurementPointRef(Gallenex.Mobile.Inspections.Model.MeasurementPoint from) { return from == null ? null : new Gallenex.Mobile.Inspections.Model.MeasurementPointRef(from); }
        /// <summary>
        /// A Guid is never null, so this conversion always produces a reference.
        /// </summary>
        public static implicit operator Gallenex.Mobile.Inspections.Model.MeasurementPointRef(System.Guid from) { return new Gallenex.Mobile.Inspections.Model.MeasurementPointRef(from); }
        public MeasurementPointRef() { }
        public MeasurementPointRef(Gallenex.Mobile.Inspections.Model.MeasurementPoint mp) : base(mp) { }
        /// <summary>
        /// The Guid converts to a nullable Guid, which picks the base constructor taking an identifier.
        /// </summary>
        public MeasurementPointRef(System.Guid universalID) : base(universalID) { }
    }
}
