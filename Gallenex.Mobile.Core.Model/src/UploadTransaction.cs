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
	/// Stored locally in the UploadTransaction table and serialized under the contract name
	/// DotNetCreateUploadTransaction with an empty namespace, so renaming either changes the stored
	/// or exchanged shape. JSON is opt-in: only members marked JsonProperty are written.
	/// </summary>
	[Table("UploadTransaction")]
	[DataContract(Name = "DotNetCreateUploadTransaction", Namespace = "")]
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class UploadTransaction : Persistent
	{
		/// <summary>
		/// Numbering starts at 1, so a zero value never matches a named member; the stored and
		/// exchanged values depend on this order, so new members belong at the end.
		/// </summary>
		public enum TransactionTypes
		{
			Creation = 1,
			Modification,
			Deletion,
			MethodInvocation
		}

		bool generated;
		bool processLast;
		string className;
		DateTime? dateAndTime;
		string instanceDescription;
		/// <summary>
		/// New transactions default to Modification rather than null; callers creating other kinds
		/// have to set the type explicitly.
		/// </summary>
		TransactionTypes? transactionType = TransactionTypes.Modification;
		string methodName;
		string universalIDOfTheInstance;
		string xml;
		string universalIDOfmethodArgument;
		int? methodIDToRunPostDialog;
		Guid? mobileComputerId;
		MobilePC mobileComputer;
		Guid? siteId;
		Site site;
		Guid? actionTakenByEmployeeId;
		Employee actionTakenByEmployee;
		Guid? synchronizationHistoryId;
		Guid? groupId;
		/// <summary>
		/// Starts true, so a transaction counts as succeeded until something sets it false.
		/// </summary>
		bool succeeded = true;

		public UploadTransaction() { }

		/// <summary>
		/// NullValueHandling has no effect on a non-nullable bool, so false is still written.
		/// Without DataMember this flag is left out of the data contract.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool Generated
		{
			get { return generated; }
			set
			{
				// Every setter returns early on an equal value, so IsChanged and PropertyChanged
				// fire only on a real change. Assigning the same value never marks the record
				// dirty.
				if (generated == value) return;
				generated = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool ProcessLast
		{
			get { return processLast; }
			set
			{
				if (processLast == value) return;
				processLast = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// The name of the class of the instance that was updated, deleted, created etc.
		/// </summary>
		[DataMember]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ClassName
		{
			get { return className; }
			set
			{
				// Ordinal comparison: values differing only in case or culture count as a change.
				if(String.Equals(className, value, StringComparison.Ordinal)) return;
				className = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// The date and time the transaction took place
		/// </summary>
		[DataMember]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? DateAndTime
		{
			get { return dateAndTime; }
			set
			{
				if(dateAndTime == value) return;
				dateAndTime = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// A textual representation of the instance's identity
		/// </summary>
		[DataMember]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string InstanceDescription
		{
			get { return instanceDescription; }
			set
			{
				if (String.Equals(instanceDescription, value, StringComparison.Ordinal)) return;
				instanceDescription = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// The type of transaction (create, update,  delete etc)
		/// </summary>
		[DataMember]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public TransactionTypes? TransactionType
		{
			get { return transactionType; }
			set
			{
				if(transactionType == value) return;
				transactionType = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
		/// <summary>
		/// The name of the method to be invoked on the AM Server Side Object
		/// </summary>
		[DataMember]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string MethodName
		{
			get { return methodName; }
			set
			{
				if(String.Equals(methodName, value, StringComparison.Ordinal)) return;
				methodName = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// The universalID of the instance updated, deleted, created etc.
		/// </summary>
		[Indexed]
		[DataMember]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string UniversalIDOfTheInstance
		{
			get { return universalIDOfTheInstance; }
			set
			{
				if(String.Equals(universalIDOfTheInstance, value, StringComparison.Ordinal)) return;
				universalIDOfTheInstance = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
		/// <summary>
		/// The xml data associated with the transaction.
		/// </summary>
		[DataMember]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string XML
		{
			get { return xml; }
			set
			{
				if(String.Equals(xml, value, StringComparison.Ordinal)) return;
				xml = value;
				IsChanged = true;
				RaisePropertyChanged();

			}
		}
		/// <summary>
		/// The universalID of the object that was used to invoke the instance's method.  Generally a UniversalID of the TaskCirtificate for Calibration and Mainteannce Tasks.
		/// </summary>
		[DataMember]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string UniversalIDOfmethodArgument
		{
			get { return universalIDOfmethodArgument; }
			set
			{
				if(String.Equals(universalIDOfmethodArgument, value, StringComparison.Ordinal)) return;
				universalIDOfmethodArgument = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
		/// <summary>
		/// Has no JsonProperty-free twin: it is written by both serializers, and null is skipped in
		/// JSON.
		/// </summary>
		[DataMember]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? MethodIDToRunPostDialog
		{
			get { return methodIDToRunPostDialog; }
			set
			{
				if(methodIDToRunPostDialog == value) return;
				methodIDToRunPostDialog = value;
				IsChanged = true;
				RaisePropertyChanged();

			}
		}
		/// <summary>
		/// The Id of the <see cref="MobilePC"/> in the brokering
		/// </summary>
		[ForeignKey(typeof(MobilePC))]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Guid? MobileComputerId
		{
			get { return mobileComputerId; }
			set
			{
				if(mobileComputerId == value) return;
				mobileComputerId = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
		/// <summary>
		/// The <see cref="MobilePC"/> associated with the transaction.
		/// </summary>
		[DataMember]
		[ReferencesOne(nameof(MobileComputerId))]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MobilePC MobileComputer
		{
			get { return mobileComputer; }
			set
			{
				// Uses Equals on the referenced object, so whether a replacement counts as a
				// change depends on how MobilePC defines equality.
				if(Equals(mobileComputer, value)) return;
				mobileComputer = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
		/// <summary>
		/// The Id of the <see cref="Site"/> for the transaction.
		/// </summary>
		[ForeignKey(typeof(Site))]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Guid? SiteId
		{
			get { return siteId; }
			set
			{
				if(siteId == value) return;
				siteId = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
		/// <summary>
		/// The site associated with the transaction
		/// </summary>
		[DataMember(IsRequired = false)]
		[ReferencesOne(nameof(SiteId))]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public Site Site
		{
			get { return site; }
			set
			{
				if(Equals(site, value)) return;
				site = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
        /// <summary>
        /// The id of the <see cref="Employee"/> associated with the transaction
        /// </summary>
        [ForeignKey(typeof(Employee))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? ActionTakenByEmployeeId
        {
			get { return actionTakenByEmployeeId; }
			set
			{
				if (actionTakenByEmployeeId == value) return;
				actionTakenByEmployeeId = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
        /// <summary>
        /// The employee that caused the transaction
        /// </summary>
        [DataMember(IsRequired = false)]
        [ReferencesOne(nameof(ActionTakenByEmployeeId), CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeDelete | CascadeOperation.CascadeInsert)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Employee ActionTakenByEmployee
        {
			get { return actionTakenByEmployee; }
			set
			{
				if(Equals(actionTakenByEmployee, value)) return;
				actionTakenByEmployee = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
        /// <summary>
        /// The id of the <see cref="SynchronisationHistory"/> that was current when the transaction was generated.
        /// </summary>
        [DataMember(IsRequired = false)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? SynchronizationHistoryId
        {
			get { return synchronizationHistoryId; }
			set
			{
				if (synchronizationHistoryId == value) return;
				synchronizationHistoryId = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
        /// <summary>
        /// When identifies a group of transactions that need to be processed together on the server side
        /// </summary>
        /// <value>The identifier.</value>
        public Guid? GroupId
        {
            get { return groupId; }
            set
            {
                if(groupId == value) return;
                groupId = value;
                IsChanged = true;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="UploadTransaction"/> succeeded.
        /// </summary>
        /// <value><c>true</c> if the transaction succeeded; otherwise, <c>false</c>.</value>
        public bool Succeeded
        {
            get {return succeeded;}
            set
            {
                if(succeeded == value) return;
                succeeded = value;
                IsChanged = true;
                RaisePropertyChanged();
            }
        }
	}
}
