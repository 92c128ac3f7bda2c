/*
 * Holds four plain string settings behind IAuthenticationSettings; in the opt-in JSON each one is
 * written only when it is not null, and no property carries DataMember for the data contract
 * serializer.
 */
namespace Gallenex.Mobile.Core.Model
{
   using System;
   using System.Runtime.Serialization;
   using Newtonsoft.Json;

   [DataContract(Namespace = "")]
   [JsonObject(MemberSerialization.OptIn)]
   public sealed class AuthenticationSettings : IAuthenticationSettings
   {
      #region Public Properties

      /// <summary>
      /// Nothing here validates the value; an unset value stays null and is left out of the JSON.
      /// </summary>
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public String AuthorityUri { get; set; }

      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public String RedirectUri { get; set; }

      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public String ClientId { get; set; }

      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public String Scope { get; set; }

      #endregion
   }
}
