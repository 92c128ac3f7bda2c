/*
 * Defines the MaintenanceGroup table row, which holds only a name beyond what Persistent provides;
 * the setter stores the name, sets IsChanged and raises PropertyChanged only when an ordinal
 * comparison finds a difference.
 */
namespace Gallenex.Mobile.Core.Model
{
   using System;
   using Newtonsoft.Json;
   using SQLite;

   [Table("MaintenanceGroup")]
   [JsonObject(MemberSerialization.OptIn)]
   public sealed class MaintenanceGroup : Persistent
   {
      #region Fields

      private String maintenanceGroupName;

      #endregion

      #region Constructors

      public MaintenanceGroup()
      {
      }

      #endregion

      #region Public Properties

      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public String MaintenanceGroupName
      {
         get => this.maintenanceGroupName;
         set
         {
            if (!string.Equals(this.maintenanceGroupName, value, StringComparison.Ordinal))
            {
               this.maintenanceGroupName = value;
               this.IsChanged = true;
               // This literal has to match the property name for bindings to react.
               this.RaisePropertyChanged("MaintenanceGroupName");
            }
         }
      }

      #endregion
   }
}
