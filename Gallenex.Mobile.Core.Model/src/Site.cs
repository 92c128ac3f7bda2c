/*
 * Defines the Site table row: a name and two nullable capability flags. Each setter stores the
 * value, sets IsChanged and raises PropertyChanged only on a real change, and null values are left
 * out of the JSON.
 */
namespace Gallenex.Mobile.Core.Model
{
   using System;
   using Newtonsoft.Json;
   using SQLite;

   [Table("Site")]
   [JsonObject(MemberSerialization.OptIn)]
   public sealed class Site : Persistent
   {
      #region Fields

      private String siteName;
      private Boolean? supportsRequestForWork;
      private Boolean? supportsWorkRequest;

      #endregion

      #region Constructors

      public Site()
      {
      }

      #endregion

      #region Public Properties

      #region SiteName

      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public String SiteName
      {
         get => this.siteName;

         set
         {
            // The comparison is ordinal, so a rename that only changes case counts as a change.
            if (!String.Equals(this.siteName, value, StringComparison.Ordinal))
            {
               this.siteName = value;
               this.IsChanged = true;
               this.RaisePropertyChanged("SiteName");
            }
         }
      }

      #endregion

      #region SupportsRequestForWork

      /// <summary>
      /// Null means unset and is distinct from false; Nullable.Equals counts a move from null to
      /// false as a change.
      /// </summary>
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public Boolean? SupportsRequestForWork
      {
         get => this.supportsRequestForWork;

         set
         {
            if (!Nullable.Equals(this.supportsRequestForWork, value))
            {
               this.supportsRequestForWork = value;
               this.IsChanged = true;
               // These literal names must track the property names for PropertyChanged listeners
               // to react.
               this.RaisePropertyChanged("SupportsRequestForWork");
            }
         }
      }

      #endregion

      #region SupportsWorkRequest

      /// <summary>
      /// This flag has its own field, separate from SupportsRequestForWork, and setting one never
      /// changes the other.
      /// </summary>
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public Boolean? SupportsWorkRequest
      {
         get => this.supportsWorkRequest;

         set
         {
            if (!Nullable.Equals(this.supportsWorkRequest, value))
            {
               this.supportsWorkRequest = value;
               this.IsChanged = true;
               this.RaisePropertyChanged("SupportsWorkRequest");
            }
         }
      }

      #endregion

      #endregion
   }
}
