/*
 * Persistent settings record in the SQLite table SettingsBase, holding a one-to-many list of alarm
 * types and a current employee linked by foreign key. Each setter returns early when Equals finds
 * the value unchanged; otherwise it stores the value and calls RaisePropertyChanged. The
 * AlarmTypes and CurrentEmployee setters also set IsChanged, but CurrentEmployeeId does not.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using System.ComponentModel;
using System.Runtime.Serialization;
using Gallenex.Mobile.Core.Model.Json;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Core.Model
{
	/// <summary>
	/// Abstraction for queuing an action to run on the main thread.
	/// </summary>
	public interface IPropertyChangedDispatcher
	{
		void QueueInvokeOnMainThread(Action action);
	}

	[DataContract(Namespace="")]
	[JsonObject(MemberSerialization.OptIn)]
	[Table("SettingsBase")]
	public class SettingsBase : Persistent, INotifyPropertyChanged
	{
		private List<AlarmType> alarmTypes;
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		[OneToMany("SettingsId")]
		public List<AlarmType> AlarmTypes
		{
			get
			{
				return this.alarmTypes;
			}
			set
			{
				// List Equals compares references, so a new list holding the same items still
				// counts as a change.
				if( Equals( this.alarmTypes, value ) ) return;
				this.alarmTypes = value;
				this.IsChanged = true;
				this.RaisePropertyChanged( "AlarmTypes" );
			}
		}

		private Guid? currentEmployeeId;
		[EditorBrowsable( EditorBrowsableState.Never )]
		[ForeignKey( typeof( Employee ) )]
		public Guid? CurrentEmployeeId
		{
			get
			{
				return this.currentEmployeeId;
			}
			set
			{
				if( Equals( this.currentEmployeeId, value ) ) return;
				this.currentEmployeeId = value;
				this.RaisePropertyChanged( "CurrentEmployeeId" );
			}
		}

		private Employee currentEmployee;
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		[ReferencesOne("CurrentEmployeeId", null, CascadeOperations = SQLiteNetExtensions.Attributes.CascadeOperation.CascadeInsert)]
		public Employee CurrentEmployee
		{
			get
			{
				return this.currentEmployee;
			}
			set
			{
				if( Equals( this.currentEmployee, value ) ) return;
				this.currentEmployee = value;
				this.IsChanged = true;
				this.RaisePropertyChanged( "CurrentEmployee" );
			}
		}

		public enum MaximumPhotoSize
		{
			evLarger,
			evSmaller,
			evSmall,
			evMedium,
			evLarge,
			evOriginalSize,
		}
	}
}
