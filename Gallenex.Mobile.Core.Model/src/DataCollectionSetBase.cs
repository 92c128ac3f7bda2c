/*
 * Defines a data collection set record that SQLite-net stores, that is serialized to JSON, and
 * that is partly serialized to a data contract; it reports edits through INotifyPropertyChanged.
 * Each setter compares the new value with the old one, and only when they differ does it store the
 * value, set IsChanged to true and raise PropertyChanged, so assigning the same value again does
 * nothing. The assigned employee is linked by a foreign key Guid plus a referenced Employee object
 * that SQLiteNetExtensions manages. Nested enums give the status, the kind and the source
 * document, each with explicit numbers.
 */
namespace Gallenex.Mobile.Core.Model
{
   using System;
   using System.ComponentModel;
   using System.Runtime.Serialization;
   using Gallenex.Mobile.Core.Model.Attributes;
   using Newtonsoft.Json;
   using SQLite;
   using SQLiteNetExtensions.Attributes;

   /// <summary>
   /// Data contract XML uses the name DotNetDataCollectionSet rather than the class name and takes
   /// only members marked DataMember, while JSON takes only JsonProperty members.
   /// </summary>
   [DataContract(Name = "DotNetDataCollectionSet", Namespace = "")]
   [JsonObject(MemberSerialization.OptIn)]
   public class DataCollectionSetBase : Persistent, INotifyPropertyChanged
   {
      #region Fields

      private string activityCode;
      private DateTime? activityDate;
      private Employee assignedEmployee;
      private Guid? assignedEmployeeId;
      private DateTime? dateAndTimeLastUploaded;
      private int? percentComplete;
      private int? sequenceNumber;
      private SourceDataCollectionDocument? sourceDocumentType;
      private DataCollectionSetStatus? status;
      private int? timesUploaded;
      private string title;
      private DataCollectionSetType? type;

      private bool downloading;

      #endregion

      #region Public Properties

      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public string ActivityCode
      {
         get => this.activityCode;

         set
         {
            // The comparison is ordinal, so values that differ only in case count as a change, and
            // null to null is no change.
            if (!string.Equals(this.activityCode, value, StringComparison.Ordinal))
            {
               this.activityCode = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.ActivityCode));
            }
         }
      }

      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public DateTime? ActivityDate
      {
         get => this.activityDate;
         set
         {
            // Nullable.Equals treats two nulls as equal and a null against a value as different,
            // so clearing a set date counts as a change.
            if (!Nullable.Equals(this.activityDate, value))
            {
               this.activityDate = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.ActivityDate));
            }
         }
      }

      /// <summary>
      /// This is the foreign key column for AssignedEmployee; it has no JsonProperty, so the JSON
      /// carries the Employee object instead.
      /// </summary>
      [ForeignKey(typeof(Employee))]
      [EditorBrowsable(EditorBrowsableState.Never)]
      public Guid? AssignedEmployeeId
      {
         get => this.assignedEmployeeId;
         set
         {
            // Unlike the other setters, this one does not set IsChanged; it only raises
            // PropertyChanged.
            if (!Nullable.Equals(this.assignedEmployeeId, value))
            {
               this.assignedEmployeeId = value;
               this.RaisePropertyChanged(nameof(this.AssignedEmployeeId));
            }
         }
      }

      /// <summary>
      /// SQLiteNetExtensions loads and saves this object through AssignedEmployeeId.
      /// </summary>
      [ReferencesOne(nameof(AssignedEmployeeId))]
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public Employee AssignedEmployee
      {
         get => this.assignedEmployee;
         set
         {
            // Static object.Equals handles null on either side before it calls Employee's Equals.
            if (!Equals(this.assignedEmployee, value))
            {
               this.assignedEmployee = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.AssignedEmployee));
            }
         }
      }

      [JsonUploadProperty]
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public DateTime? DateAndTimeLastUploaded
      {
         get => this.dateAndTimeLastUploaded;
         set
         {
            if (!Nullable.Equals(this.dateAndTimeLastUploaded, value))
            {
               this.dateAndTimeLastUploaded = value;
               this.IsChanged = true;
               // Both names are raised because DateAndTimeLastUploadedUtc is computed from this
               // field.
               RaisePropertyChanged(nameof(DateAndTimeLastUploadedUtc));
               RaisePropertyChanged(nameof(DateAndTimeLastUploaded));
            }
         }
      }

      /// <summary>
      /// Gets date and time last uploaded as UTC
      /// </summary>
      [DataMember(Name = "DateAndTimeUploaded", EmitDefaultValue = false)]
      [Ignore]
      [JsonIgnore]
      public UtcDateTime DateAndTimeLastUploadedUtc
      {
         // The getter builds a new wrapper on each read and returns null when no upload time is
         // set; that null is then omitted from data contract output, and the property appears in
         // neither SQLite nor JSON.
         get => DateAndTimeLastUploaded.HasValue ? new UtcDateTime(DateAndTimeLastUploaded.Value) : null;
         set
         {
            if (!Equals(DateAndTimeLastUploadedUtc, value))
            {
               IsChanged = true;
               RaisePropertyChanged(nameof(DateAndTimeLastUploadedUtc));
            }
         }
      }

      /// <summary>
      /// This is one of four members marked DataMember, so it appears in both JSON and data
      /// contract output; no range is enforced, so values outside 0 to 100 are accepted.
      /// </summary>
      [DataMember(EmitDefaultValue = false)]
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public int? PercentComplete
      {
         get => this.percentComplete;
         set
         {
            if (!Nullable.Equals(this.percentComplete, value))
            {
               this.percentComplete = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.PercentComplete));
            }
         }
      }

      /// <summary>
      /// A plain nullable number, with no uniqueness or range check here.
      /// </summary>
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public int? SequenceNumber
      {
         get => this.sequenceNumber;
         set
         {
            if (!Nullable.Equals(this.sequenceNumber, value))
            {
               this.sequenceNumber = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.SequenceNumber));
            }
         }
      }

      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public SourceDataCollectionDocument? SourceDocumentType
      {
         get => this.sourceDocumentType;
         set
         {
            if (!Nullable.Equals(this.sourceDocumentType, value))
            {
               this.sourceDocumentType = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.SourceDocumentType));
            }
         }
      }

      /// <summary>
      /// This is also a DataMember; a null status is omitted from both JSON and data contract
      /// output.
      /// </summary>
      [DataMember(EmitDefaultValue = false)]
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public DataCollectionSetStatus? Status
      {
         get => this.status;
         set
         {
            if (!Nullable.Equals(this.status, value))
            {
               this.status = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.Status));
            }
         }
      }

      /// <summary>
      /// Nothing in this class increments the count; it changes only when it is assigned.
      /// </summary>
      [DataMember(EmitDefaultValue = false)]
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public int? TimesUploaded
      {
         get => this.timesUploaded;
         set
         {
            if (!Nullable.Equals(this.timesUploaded, value))
            {
               this.timesUploaded = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.TimesUploaded));
            }
         }
      }

      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public string Title
      {
         get => this.title;

         set
         {
            if (!string.Equals(this.title, value, StringComparison.Ordinal))
            {
               this.title = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.Title));
            }
         }
      }

      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public DataCollectionSetType? Type
      {
         get => this.type;
         set
         {
            if (!Nullable.Equals(this.type, value))
            {
               this.type = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.Type));
            }
         }
      }

      /// <summary>
      /// With SQLite Ignore and no JsonProperty, the flag is neither stored nor serialized, yet
      /// changing it still sets IsChanged.
      /// </summary>
      [Ignore]
      public bool Downloading
      {
         get => this.downloading;
         set
         {
            if (this.downloading != value)
            {
               this.downloading = value;
               this.IsChanged = true;
               this.RaisePropertyChanged(nameof(this.Downloading));
            }
         }
      }

      #endregion

      #region Public Enums

      /// <summary>
      /// The values are spaced apart rather than sequential; Json.NET and SQLite-net write enums as
      /// their numbers by default, so renumbering changes stored and transmitted data.
      /// </summary>
      public enum DataCollectionSetStatus
      {
         New = 10,
         Assigned = 15,
         Downloaded = 20,
         Uploaded = 30,
         Closed = 40,
         Canceled = 50
      }

      /// <summary>
      /// All is 0, the enum's default, so a non-null value that was never assigned reads as All.
      /// </summary>
      public enum DataCollectionSetType
      {
         All = 0,
         Repetitive = 10,
         OneTime = 20
      }

      /// <summary>
      /// The values skip 20; a cast can still hold any integer that has no name here.
      /// </summary>
      public enum SourceDataCollectionDocument
      {
         WorkOrderTask = 10,
         StandardJob = 30,
         StandardTask = 40,
         CountSheet = 50,
         SAPMaintenanceOrder = 60,
         InteropWorkOrder = 70
      }

      #endregion
   }
}
