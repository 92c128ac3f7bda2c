/*
 * Reuses XmlQuantity unchanged but serializes under the data contract name ValueCollected.
 */
using Gallenex.Mobile.Core.Model;
using System.Runtime.Serialization;

namespace Gallenex.Mobile.Inspections.Model
{
    [DataContract(Name = "ValueCollected", Namespace = "")]
    public sealed class ValueCollectedQuantity : XmlQuantity
    {
    }
}
