/*
 * Defines the alarm type record and a reference wrapper for it. Both map to the SQLite table
 * "AlarmType" and are serialized with Newtonsoft.Json on an opt-in basis. Every property setter
 * follows one pattern: return early when the new value equals the current one, otherwise store it,
 * set IsChanged and raise a property-changed notification. Assigning the same value again
 * therefore neither marks the record dirty nor notifies listeners. Settings is tied to SettingsId
 * through a SQLiteNetExtensions one-to-one reference.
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

	[Table("AlarmType")]
	[DataContract(Namespace = "")]
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class AlarmTypeRef : PersistentReference<AlarmType>
	{
		public AlarmTypeRef() { }
		public AlarmTypeRef(AlarmType at) : base(at) { }
		public AlarmTypeRef(Guid universalID) : base(universalID) { }
		/// <summary>
		/// A null AlarmType converts to a null reference rather than to an empty wrapper, while a
		/// Guid, being a value type, always yields a new wrapper.
		/// </summary>
		public static implicit operator AlarmTypeRef(AlarmType from) => from == null ? null : new AlarmTypeRef(from);
		public static implicit operator AlarmTypeRef(Guid from) => new AlarmTypeRef(from);
	}

	[Table("AlarmType")]
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class AlarmType : Persistent
	{
		/// <summary>
		/// The explicit numbers, not the declaration order, are the stored values; no member is
		/// zero, and an unset level is kept as null in the nullable field.
		/// </summary>
		public enum ecAlarmLevel
		{
			evElevated = 0x00000003, // 3
			evGuarded = 0x00000002, // 2
			evHigh = 0x00000004, // 4
			evSevere = 0x00000005, // 5
		}

		ecAlarmLevel? alarmLevel;
		int? lightColour;
		int? darkColour;
		int? lightTextColour;
		int? darkTextColour;
		bool? collectorsNoteMandatory;
		Guid? settingsId;
		SettingsBase settings;

		public AlarmType() { }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public ecAlarmLevel? AlarmLevel
		{
			get { return alarmLevel; }
			set
			{
				// Two nullables compare equal when both are null, so clearing an already-null
				// level returns here without raising a notification.
				if(alarmLevel == value) return;
				alarmLevel = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? LightColour
		{
			get { return lightColour; }
			set
			{
				if(lightColour == value) return;
				lightColour = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? DarkColour
		{
			get { return darkColour; }
			set
			{
				if(darkColour == value) return;
				darkColour = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? LightTextColour
		{
			get { return lightTextColour; }
			set
			{
				if(lightTextColour == value) return;
				lightTextColour = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? DarkTextColour
		{
			get { return darkTextColour; }
			set
			{
				if(darkTextColour == value) return;
				darkTextColour = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? CollectorsNoteMandatory
		{
			get { return collectorsNoteMandatory; }
			set
			{
				if(collectorsNoteMandatory == value) return;
				collectorsNoteMandatory = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}

		[ForeignKey(typeof(SettingsBase))]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Guid? SettingsId
		{
			get { return settingsId; }
			set
			{
				if(settingsId == value) return;
				settingsId = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
		[ReferencesOne(nameof(SettingsId))]
		public SettingsBase Settings
		{
			get { return settings; }
			set
			{
				// Uses static object.Equals, so two nulls count as equal and non-null values use
				// the type's own equality; assigning here leaves SettingsId unchanged.
				if(Equals(settings, value)) return;
				settings = value;
				IsChanged = true;
				RaisePropertyChanged();
			}
		}
	}
}
