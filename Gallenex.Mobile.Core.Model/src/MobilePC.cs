/*
 * Defines the MobilePC table row, which describes a computer together with its site, employee and
 * maintenance group. Site, Employee and MaintenanceGroup each pair a foreign key Guid with a
 * referenced object loaded by SQLiteNetExtensions, while EmployeeName and MaintenanceGroupName are
 * separate strings that nothing here keeps in step with those objects. On a real change, each
 * setter stores the value, sets IsChanged and raises PropertyChanged, but the three foreign key
 * setters skip IsChanged. Selected and LastDownloadedChecksheetDataAt are kept out of JSON, but
 * because they lack Ignore they still become table columns.
 */
namespace Gallenex.Mobile.Core.Model
{
   using System;
   using System.ComponentModel;
   using Newtonsoft.Json;
   using SQLite;
   using SQLiteNetExtensions.Attributes;

   [Table("MobilePC")]
   [JsonObject(MemberSerialization.OptIn)]
   public sealed class MobilePC : Persistent
   {
      #region Fields

      private String computerName;
      private Employee employee;
      private String employeeName;
      private MaintenanceGroup maintenanceGroup;
      private String maintenanceGroupName;
      private Guid? employeeId;
      private Guid? maintenanceGroupId;
      private Site site;
      private Guid? siteId;
      private String siteName;
      private bool? enforceRouteCompliance;
      private bool selected;
      private DateTime? lastDownloadedChecksheetDataAt;

      #endregion

      #region Constructors

      public MobilePC()
      {
      }

      #endregion

      #region Public Properties

      [ForeignKey(typeof(Site))]
      [EditorBrowsable(EditorBrowsableState.Never)]
      public Guid? SiteId
      {
         get => this.siteId;
         set
         {
            // Static Equals boxes the two Guid? values and, like Nullable.Equals, treats two nulls
            // as equal and compares Guids by value.
            if (!Equals(this.siteId, value))
            {
               this.siteId = value;
               this.RaisePropertyChanged("SiteId");
            }
         }
      }

      /// <summary>
      /// Unlike the Employee and MaintenanceGroup links, this one cascades all operations, so
      /// recursive SQLiteNetExtensions calls also read, insert and delete the Site.
      /// </summary>
      [ReferencesOne(nameof(SiteId), ReadOnly = false, CascadeOperations = CascadeOperation.All)]
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public Site Site
      {
         get => this.site;
         set
         {
            if (!Equals(this.site, value))
            {
               this.site = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.Site));
            }
         }
      }

      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public String ComputerName
      {
         get => this.computerName;
         set
         {
            if (!String.Equals(this.computerName, value, StringComparison.Ordinal))
            {
               this.computerName = value;
               this.IsChanged = true;
               this.RaisePropertyChanged("ComputerName");
            }
         }
      }

      [ForeignKey(typeof(Employee))]
      [EditorBrowsable(EditorBrowsableState.Never)]
      public Guid? EmployeeId
      {
         get => this.employeeId;
         set
         {
            if (!Nullable.Equals(this.employeeId, value))
            {
               this.employeeId = value;
               this.RaisePropertyChanged("EmployeeId");
            }
         }
      }

      [ReferencesOne(nameof(EmployeeId))]
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public Employee Employee
      {
         get => this.employee;
         set
         {
            if (!Equals(this.employee, value))
            {
               this.employee = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.Employee));
            }
         }
      }

      /// <summary>
      /// This name is stored and serialized on its own; assigning Employee does not update it.
      /// </summary>
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public String EmployeeName
      {
         get => this.employeeName;
         set
         {
            if (!String.Equals(this.employeeName, value, StringComparison.Ordinal))
            {
               this.employeeName = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.EmployeeName));
            }
         }
      }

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
            if (!Equals(this.maintenanceGroup, value))
            {
               this.maintenanceGroup = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.MaintenanceGroup));
            }
         }
      }

      /// <summary>
      /// Like EmployeeName, this is a separate copy and is not derived from MaintenanceGroup.
      /// </summary>
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public String MaintenanceGroupName
      {
         get => this.maintenanceGroupName;
         set
         {
            if (!String.Equals(this.maintenanceGroupName, value, StringComparison.Ordinal))
            {
               this.maintenanceGroupName = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.MaintenanceGroupName));
            }
         }
      }

      /// <summary>
      /// Null, true and false are three distinct states, and null is left out of the JSON.
      /// </summary>
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public bool? EnforceRouteCompliance
      {
         get => this.enforceRouteCompliance;
         set
         {
            if (!Nullable.Equals(this.enforceRouteCompliance, value))
            {
               this.enforceRouteCompliance = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.EnforceRouteCompliance));
            }
         }
      }

      /// <summary>
      /// This local selection flag is kept out of JSON, yet toggling it still marks the row as
      /// changed.
      /// </summary>
      [JsonIgnore]
      public bool Selected
      {
         get => this.selected;
         set
         {
            if (this.selected != value)
            {
               this.selected = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.Selected));
            }
         }
      }

      /// <summary>
      /// The value is kept only in the local table and is never written to JSON.
      /// </summary>
      [JsonIgnore]
      public DateTime? LastDownloadedChecksheetDataAt
      {
         get => this.lastDownloadedChecksheetDataAt;
         set
         {
            if (!Nullable.Equals(this.lastDownloadedChecksheetDataAt, value))
            {
               this.lastDownloadedChecksheetDataAt = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.LastDownloadedChecksheetDataAt));
            }
         }
      }

      #endregion
   }
}
