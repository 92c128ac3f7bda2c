/*
 * Abstract base for model objects that are stored through SQLite and serialized as opt-in
 * DataContract or JSON. Each tracked setter ignores an unchanged value, otherwise stores it, sets
 * IsChanged and raises PropertyChanged. The event goes through the static Dispatcher when one is
 * set, and otherwise runs on the caller's thread. Objects start in the loading state, and
 * StopLoading ends it and clears IsChanged. Equality and hashing go by concrete type and
 * UniversalID.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SQLite;

namespace Gallenex.Mobile.Core.Model
{
	[DataContract(Namespace = "")]
	[JsonObjectAttribute(MemberSerialization.OptIn)]
	public abstract class Persistent : INotifyPropertyChanged
	{
		#region -- Constructors --

		protected Persistent()
		{
		}

		/// <summary>
		/// Puts the object back into the loading state before DataContract deserialization fills in
		/// its members.
		/// </summary>
		[OnDeserializing]
		internal void OnDeserializingMethod(StreamingContext context)
		{
			this.Loading = true;
		}

		#endregion


		#region -- Public Static Properties --

		/// <summary>
		/// Gets or sets the dispatcher which is used to raise change events on the main thread.
		/// </summary>
		/// <value>The dispatcher.</value>
		public static IPropertyChangedDispatcher Dispatcher { get; set; }

		#endregion


		#region -- Public Properties --

		/// <summary>
		/// The [Ignore] attribute keeps this out of the SQLite table, and it has no serialization
		/// attribute, so it exists only in memory.
		/// </summary>
		[Ignore()]
		public int? ObjectID {
			get { return this.objId; }
			set {
				if (this.objId == value)
					return;
				this.objId = value;
				IsChanged = true;
				RaisePropertyChanged ("ObjectID");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This is the SQLite primary key, and a null value is left out of both DataContract and
        /// JSON output.
        /// </summary>
        [PrimaryKey]
        [DataMember(EmitDefaultValue = false)]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public virtual Guid? UniversalID {
			get { return this.uuid; }
			set {
				if (this.uuid == value)
					return;
				
				this.uuid = value;
				IsChanged = true;
				RaisePropertyChanged("UniversalID");
			}
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? LastUpdatedOn {
			get { return this.modifiedAt; }
			set {
				if (this.modifiedAt == value)
					return;
				this.modifiedAt = value;
				IsChanged = true;
				RaisePropertyChanged("LastUpdatedOn");
			}
		}

		/// <summary>
		/// Having no DataMember or JsonProperty, this is stored in SQLite but skipped by opt-in
		/// serialization.
		/// </summary>
		public DateTime? LastDownloadedAt {
			get { return this.downloadedAt; }
			set {
				if (this.downloadedAt == value)
					return;

				this.downloadedAt = value;
				IsChanged = true;
				RaisePropertyChanged("LastDownloadedAt");
			}
		}

		[Ignore ()]
		public bool Loading {
			get {
				return this.isLoading;
			}
			set {
				if (this.isLoading == value)
					return;

				this.isLoading = value;
				RaisePropertyChanged ("Loading");
			}
		}

		/// <summary>
		/// The other tracked setters set this to true; only StopLoading or outside code sets it
		/// back to false.
		/// </summary>
		[Ignore ()]
		public virtual bool IsChanged {
			get { return this.changed; }
			set {
				if (this.changed == value)
					return;

				this.changed = value;
				RaisePropertyChanged ("IsChanged");
			}
		}
		#endregion


		#region -- Public Methods --

		public override bool Equals (object obj)
		{
			if (base.Equals (obj))
				return true;

			var other = obj as Persistent;
			if (other == null)
				return false;

			// Two objects of different subclasses, or any object without a UniversalID, are
			// unequal unless they are the same reference.
			if (GetType() != other.GetType () || !UniversalID.HasValue || !other.UniversalID.HasValue)
				return false;

			return object.Equals (UniversalID?.ToString(), other.UniversalID?.ToString());
		}

		public static bool operator == (Persistent left, Persistent right)
		{
			// object.Equals returns true when both sides are null and false when only one is;
			// otherwise it calls left.Equals(right).
			return object.Equals (left, right);
		}

		public static bool operator != (Persistent left, Persistent right)
		{
			return !object.Equals (left, right);
		}
			
		public override int GetHashCode()
		{
			// A null UniversalID hashes to 0, so keep the ID fixed while the object sits in a
			// hashed collection.
			return UniversalID.GetHashCode();
		}

		/// <summary>
		/// Ends loading: the object counts as unchanged from here on.
		/// </summary>
		public void StopLoading ()
		{
			Loading = false;
			IsChanged = false;
		}

		public void RaisePropertyChanged ([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			if (this.PropertyChanged != null) {
				if (Dispatcher != null) {
					// The queued lambda reads PropertyChanged again when it runs, so a handler
					// removed in the meantime is not called.
					Dispatcher.QueueInvokeOnMainThread (() => PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName)));
				} else
					PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
			}
		}

		#endregion


		#region -- Private Fields --

		/// <summary>
		/// New instances start in the loading state.
		/// </summary>
		bool isLoading = true;
		#endregion

		/// <summary>
		/// Being excluded from JSON, without a DataMember and without [Ignore], this is still
		/// mapped as a SQLite column.
		/// </summary>
		[JsonIgnore()]
		public bool IsNew {
			get {
				return this.isNew;
			}
			set {
				if (this.isNew == value)
					return;

				this.isNew = value;
				IsChanged = true;
				RaisePropertyChanged ("IsNew");
			}
		}

		#region -- Private Fields --
		Nullable<int> objId;
		Nullable<System.Guid> uuid;
		Nullable<DateTime> modifiedAt;
		Nullable<DateTime> downloadedAt;
		bool changed;
		bool isNew;
		#endregion
	}
}
