/*
 * Abstract base that carries a nullable Guid and a list of UploadTransaction items, each written
 * to JSON only when not null, so an unset list is omitted rather than written as empty.
 */
namespace Gallenex.Mobile.Core.Model
{
   using System;
   using System.Collections.Generic;
   using Gallenex.Mobile.Core.Model.Attributes;
   using Newtonsoft.Json;

   [JsonObject(MemberSerialization.OptIn)]
   public abstract class UploadTransactionGroupBase
   {
      #region Public Properties

      [JsonUploadProperty]
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public Guid? SynchronizationHistory { get; set; }

      [JsonUploadProperty]
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public List<UploadTransaction> UploadTransactions { get; set; }

      #endregion
   }
}
