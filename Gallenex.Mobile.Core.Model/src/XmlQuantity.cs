/*
 * Abstract data contract that pairs an optional quantity with a unit string; EmitDefaultValue =
 * false omits either one when it is null.
 */
namespace Gallenex.Mobile.Core.Model
{
   using System.Runtime.Serialization;

   [DataContract(Namespace = "")]
   public abstract class XmlQuantity
   {
      #region Public Properties

      [DataMember(EmitDefaultValue = false)]
      public double? Quantity { get; set; }

      [DataMember(EmitDefaultValue = false)]
      public string Unit { get; set; }

      #endregion
   }
}
