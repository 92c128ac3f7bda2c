/*
 * Defines the Employee table row: a name, a number and an optional maintenance group, linked by a
 * foreign key Guid and a referenced MaintenanceGroup object. Each setter stores the value, sets
 * IsChanged and raises PropertyChanged only when the value differs, except MaintenanceGroupId,
 * which only raises.
 */
namespace Gallenex.Mobile.Core.Model
{
   using System;
   using System.ComponentModel;
   using System.Runtime.Serialization;
   using Newtonsoft.Json;
   using SQLite;
   using SQLiteNetExtensions.Attributes;

   /// <summary>
   /// The class is marked DataContract, but no property here has DataMember, so data contract
   /// output holds none of these fields; JSON takes those with JsonProperty.
   /// </summary>
   [Table("Employee")]
   [DataContract(Namespace = "")]
   [JsonObject(MemberSerialization.OptIn)]
   public sealed class Employee : Persistent, INotifyPropertyChanged
   {
      #region Fields

      private string name;
      private string number;
      private Guid? maintenanceGroupId;
      private MaintenanceGroup maintenanceGroup;

      #endregion

      #region Constructors

      public Employee()
      {
      }

      #endregion

      #region Public Properties

      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public string EmployeeName
      {
         get => this.name;

         set
         {
            if (!string.Equals(this.name, value, StringComparison.Ordinal))
            {
               this.name = value;
               this.IsChanged = true;
               // Property names are passed as string literals, so renaming a property means
               // changing the literal too, or listeners receive the old name.
               this.RaisePropertyChanged("EmployeeName");
            }
         }
      }

      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public string EmployeeNumber
      {
         get => this.number;

         set
         {
            if (!string.Equals(this.number, value, StringComparison.Ordinal))
            {
               this.number = value;
               this.IsChanged = true;
               this.RaisePropertyChanged("EmployeeNumber");
            }
         }
      }

      /// <summary>
      /// SQLiteNetExtensions uses this key to load and save MaintenanceGroup; it has no
      /// JsonProperty, so only the object reaches the JSON.
      /// </summary>
      [ForeignKey(typeof(MaintenanceGroup))]
      [EditorBrowsable(EditorBrowsableState.Never)]
      public Guid? MaintenanceGroupId
      {
         get => this.maintenanceGroupId;
         set
         {
            if (!Nullable.Equals(this.maintenanceGroupId, value))
            {
               this.maintenanceGroupId = value;
               this.RaisePropertyChanged("MaintenanceGroupId");
            }
         }
      }

      [ReferencesOne(nameof(MaintenanceGroupId))]
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public MaintenanceGroup MaintenanceGroup
      {
         get => this.maintenanceGroup;
         set
         {
            if (!object.Equals(this.maintenanceGroup, value))
            {
               this.maintenanceGroup = value;
               this.IsChanged = true;
               this.RaisePropertyChanged("MaintenanceGroup");
            }
         }
      }

      #endregion
   }
}
