/*
 * Defines a data-collection record that is stored in a SQLite table and serialized both as JSON
 * and as a data contract. Each ID property is a foreign key, and each reference property loads or
 * saves the linked row through SQLiteNetExtensions. Each setter with a guard returns early on an
 * equal value; otherwise it stores the value and raises change notifications, including for
 * computed properties that read it. Reference setters also set IsChanged, while the ID setters do
 * not. Checksheet and task lookups pick a local value over an assigned one, or choose by
 * SourceDocumentType.
 */
#region usings

using System;
using System.Linq;
using System.Runtime.Serialization;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Model.Attributes;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

#endregion

namespace Gallenex.Mobile.Inspections.Model
{
	/// <summary>
	/// Only members marked JsonProperty reach JSON, because serialization is opt-in; members
	/// without Ignore are still mapped to table columns.
	/// </summary>
	[TableAttribute("DataCollectionSet")]
	[DataContract(Namespace = "", Name = "DotNetDataCollectionSet")]
	[JsonObject(MemberSerialization.OptIn)]
	[CreatesUploadTransaction(ClassName = "DataCollectionSet")]
	public sealed class DataCollectionSet : DataCollectionSetBase, System.ComponentModel.INotifyPropertyChanged

	{
		private Guid? _LocalChecksheetId;

		[ForeignKey(typeof    (CheckSheet))]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public Guid? LocalChecksheetId
		{
			get { return _LocalChecksheetId; }
			set
			{
				// Nullable.Equals treats two nulls as equal, so assigning null over null raises no
				// events.
				if (Nullable.Equals(_LocalChecksheetId, value)) return;
				_LocalChecksheetId = value;

				// ChecksheetId is computed from this value, so bindings to it must refresh as
				// well.
				RaisePropertyChanged("ChecksheetId");
				RaisePropertyChanged("LocalChecksheetId");
			}
		}

		private CheckSheetRef _LocalChecksheet;

		/// <summary>
		/// This reference has no cascade option and no JsonProperty, so it is left out of JSON and
		/// linked rows are not saved with it.
		/// </summary>
		[ReferencesOne(nameof(LocalChecksheetId))]
		public CheckSheetRef LocalChecksheet
		{
			get { return _LocalChecksheet; }
			set
			{
				if (Equals(_LocalChecksheet, value)) return;
				_LocalChecksheet = value;

				IsChanged = true;
				RaisePropertyChanged("Checksheet");
				RaisePropertyChanged(nameof(LocalChecksheet));
			}
		}

		/// <summary>
		/// Local wins when set: with local L and assigned A this gives L, and with local null it
		/// gives A; it is null only when both are null.
		/// </summary>
		[Ignore]
		public Guid? ChecksheetId => LocalChecksheetId ?? AssignedChecksheetId;

		// Covers inspections that have been copied
		[Ignore]
		public CheckSheetRef Checksheet => LocalChecksheet ?? AssignedChecksheet;

		// This is just for displaying on the title, hence no need to SavePropertyChanged
		private string _ChecksheetNumber;

		/// <summary>
		/// This property has no JsonProperty, so it is left out of JSON; the Ordinal comparison
		/// means a change in case alone still counts as a change.
		/// </summary>
		public string ChecksheetNumber
		{
			get { return _ChecksheetNumber; }
			set
			{
				if (string.Equals(_ChecksheetNumber, value, StringComparison.Ordinal)) return;

				_ChecksheetNumber = value;
				IsChanged         = true;

				RaisePropertyChanged("ChecksheetNumber");
			}
		}

		#region Set the Assigned etc.

		private Guid? _AssignedAssetId;
		[ForeignKey(typeof (Asset))]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public Guid? AssignedAssetId
		{
			get { return _AssignedAssetId; }
			set
			{
				if (Nullable.Equals(_AssignedAssetId, value)) return;
				_AssignedAssetId = value;

				RaisePropertyChanged("AssignedAssetId");
			}
		}

		private Asset _AssignedAsset;
		/// <summary>
		/// CascadeOperation.All makes SQLiteNetExtensions read, insert and delete the asset
		/// together with this record; a null asset is omitted from JSON.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		[ReferencesOne(nameof(AssignedAssetId), CascadeOperations = CascadeOperation.All)]
		public Asset AssignedAsset
		{
			get { return _AssignedAsset; }
			set
			{
				if (Equals(_AssignedAsset, value)) return;
				_AssignedAsset = value;

				IsChanged = true;
				RaisePropertyChanged("AssignedAsset");
			}
		}

		private Guid? _AssignedChecksheetId;
		[ForeignKey(typeof (CheckSheet))]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public Guid? AssignedChecksheetId
		{
			get { return _AssignedChecksheetId; }
			set
			{
				if (Nullable.Equals(_AssignedChecksheetId, value)) return;
				_AssignedChecksheetId = value;

				RaisePropertyChanged("ChecksheetId");
				RaisePropertyChanged("AssignedChecksheetId");
			}
		}

		private CheckSheetRef _AssignedChecksheet;

		/// <summary>
		/// The data contract writes this as "Checksheet" but JSON writes it as
		/// "AssignedChecksheet", and EmitDefaultValue false omits it when null.
		/// </summary>
		[DataMember(Name = "Checksheet", EmitDefaultValue = false)]
		[JsonProperty(PropertyName = nameof(AssignedChecksheet), NullValueHandling = NullValueHandling.Ignore)]
		[ReferencesOne(nameof(AssignedChecksheetId))]
		public CheckSheetRef AssignedChecksheet
		{
			get { return _AssignedChecksheet; }
			set
			{
				if (Equals(_AssignedChecksheet, value)) return;
				_AssignedChecksheet = value;

				IsChanged = true;
				RaisePropertyChanged("Checksheet");
				RaisePropertyChanged("AssignedChecksheet");
			}
		}

		private StandardJob _AssignedStandardJob;

		/// <summary>
		/// Ignore keeps this out of the table, so it exists only in memory and JSON and must be set
		/// again after loading from SQLite.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		[Ignore]
		public StandardJob AssignedStandardJob
		{
			get { return _AssignedStandardJob; }
			set
			{
				if (Equals(_AssignedStandardJob, value)) return;
				_AssignedStandardJob = value;

				IsChanged = true;
				// ParentNumber falls back to this job's number, so it is notified here.
				RaisePropertyChanged("ParentNumber");
				RaisePropertyChanged("AssignedStandardJob");
			}
		}

		private Guid? _AssignedStandardTaskId;

		[ForeignKey(typeof (StandardTask))]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public Guid? AssignedStandardTaskId
		{
			get { return _AssignedStandardTaskId; }
			set
			{
				if (Nullable.Equals(_AssignedStandardTaskId, value)) return;
				_AssignedStandardTaskId = value;

				RaisePropertyChanged(nameof(AssignedStandardTaskId));
			}
		}

		private StandardTask _AssignedStandardTask;

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		[ReferencesOne(nameof(AssignedStandardTaskId), CascadeOperations = CascadeOperation.All)]
		public StandardTask AssignedStandardTask
		{
			get { return _AssignedStandardTask; }
			set
			{
				_AssignedStandardTask = value;

				IsChanged = true;
				RaisePropertyChanged("AssignedTask");
				RaisePropertyChanged("AssignedStandardTask");
			}
		}

		private Guid? _AssignedWorkOrderTaskId;

		[ForeignKey(typeof (WorkOrderTask))]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public Guid? AssignedWorkOrderTaskId
		{
			get { return _AssignedWorkOrderTaskId; }
			set
			{
				if (Nullable.Equals(_AssignedWorkOrderTaskId, value)) return;
				_AssignedWorkOrderTaskId = value;

				RaisePropertyChanged(nameof(AssignedWorkOrderTaskId));
			}
		}

		private WorkOrderTask _AssignedWorkOrderTask;

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		[ReferencesOne(nameof(AssignedWorkOrderTaskId), CascadeOperations = CascadeOperation.All)]
		public WorkOrderTask AssignedWorkOrderTask
		{
			get { return _AssignedWorkOrderTask; }
			set
			{
				_AssignedWorkOrderTask = value;

				IsChanged = true;
				// ParentNumber reads the work-order task first, so changing it can change the
				// parent number.
				RaisePropertyChanged("ParentNumber");
				RaisePropertyChanged("AssignedTask");
				RaisePropertyChanged("AssignedWorkOrderTask");
			}
		}

		private Guid? _AssignedComputerId;
		[ForeignKey(typeof (MobilePC))]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public Guid? AssignedComputerId
		{
			get { return _AssignedComputerId; }
			set
			{
				if (Nullable.Equals(_AssignedComputerId, value)) return;
				_AssignedComputerId = value;

				RaisePropertyChanged("AssignedComputerId");
			}
		}

		private MobilePC _AssignedComputer;
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		[ReferencesOne(nameof(AssignedComputerId), CascadeOperations = CascadeOperation.All)]
		public MobilePC AssignedComputer
		{
			get { return _AssignedComputer; }
			set
			{
				_AssignedComputer = value;

				IsChanged = true;
				RaisePropertyChanged("AssignedComputer");
			}
		}
		#endregion

		/// <summary>
		/// If a work-order task is set, its WorkOrderNumber is used even when that number is null;
		/// otherwise the standard job's JobNumber is used, or null when no job is set.
		/// </summary>
		public string ParentNumber => AssignedWorkOrderTask != null ? AssignedWorkOrderTask.WorkOrderNumber : AssignedStandardJob?.JobNumber;

		[Ignore]
		public TaskBase AssignedTask
		{
			get
			{
				// Both StandardJob and StandardTask sources keep their task in
				// AssignedStandardTask. Any other source type has no task, so this returns null.
				switch (SourceDocumentType)
				{
					case SourceDataCollectionDocument.StandardJob:
					case SourceDataCollectionDocument.StandardTask:
						return AssignedStandardTask;
					case SourceDataCollectionDocument.WorkOrderTask:
						return AssignedWorkOrderTask;

					default:
						return null;
				}
			}
			set
			{
				// The cast throws InvalidCastException if the value's type does not match the
				// source type; for any other source type the value is dropped, but IsChanged is
				// still set.
				switch (SourceDocumentType)
				{
					case SourceDataCollectionDocument.WorkOrderTask:
						AssignedWorkOrderTask = (WorkOrderTask) value;
						break;

					case SourceDataCollectionDocument.StandardJob:
					case SourceDataCollectionDocument.StandardTask:
						// The inner setter raises its own AssignedTask notification, so listeners
						// see AssignedTask change twice on this path.
						AssignedStandardTask = (StandardTask) value;
						break;

					default:
						break;
				}

				IsChanged = true;
				RaisePropertyChanged("AssignedTask");
			}
		}

		private TaskBase _FullTask;

		/// <summary>
		/// Ignore plus no JsonProperty means this value is neither stored nor serialized, yet
		/// setting it still marks the record changed.
		/// </summary>
		[Ignore]
		public TaskBase FullTask
		{
			get { return _FullTask; }
			set
			{
				if (Equals(_FullTask, value)) return;
				_FullTask = value;

				IsChanged = true;
				RaisePropertyChanged("FullTask");
			}
		}

		/// <summary>
		/// A public parameterless constructor lets SQLite-net and the serializers create instances
		/// before filling the properties.
		/// </summary>
		public DataCollectionSet()
		{}
	}
}
