/*
 * Describes a document attached to a check sheet (its title, creation time, and a remote and a
 * local path), persisted to the ChecksheetDocument table and serialized to JSON by opt-in. Each
 * setter returns early on an equal value; otherwise it stores the value and raises
 * PropertyChanged. Every setter except the foreign-key one also sets IsChanged.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Model
{
	[Table("ChecksheetDocument")]
	[JsonObject( MemberSerialization.OptIn )]
	public sealed class ChecksheetDocument: Gallenex.Mobile.Core.Model.Persistent, INotifyPropertyChanged
	{
		private Guid? mChecksheetId;
		private CheckSheetRef mChecksheet;
		private string mDocumentRemotePath;
		private string mDocumentLocalPath;
		private DateTime? mCreatedOn;
		private string mTitle;

		#region ChecksheetId
		/// <summary>
		/// Not JSON-serialized under opt-in, so only the SQLite column carries this id; setting it
		/// raises PropertyChanged but leaves IsChanged untouched.
		/// </summary>
		[ForeignKey(typeof(CheckSheet))]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Guid? ChecksheetId
		{
			get { return mChecksheetId; }
			set
			{
				if( mChecksheetId == value )
				{
					return;
				}
				mChecksheetId = value;
				RaisePropertyChanged( "ChecksheetId" );
			}
		}

		/// <summary>
		/// The string must match the ChecksheetId property name. The reference is typed as
		/// CheckSheetRef while the key points at the CheckSheet table, and no cascade is declared.
		/// </summary>
		[ReferencesOne( "ChecksheetId", null )]
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public CheckSheetRef Checksheet
		{
			get { return mChecksheet; }
			set
			{
				if( Equals( mChecksheet, value ) )
				{
					return;
				}
				mChecksheet = value;
				IsChanged = true;
				RaisePropertyChanged( "Checksheet" );
			}
		}
		#endregion  ChecksheetId

		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public string DocumentRemotePath
		{
			get { return mDocumentRemotePath; }
			set
			{
				if( string.Equals( mDocumentRemotePath, value, StringComparison.Ordinal ) )
				{
					return;
				}
				mDocumentRemotePath = value;
				IsChanged = true;
				RaisePropertyChanged( "DocumentRemotePath" );
			}
		}

		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public string DocumentLocalPath
		{
			get { return mDocumentLocalPath; }
			set
			{
				if( string.Equals( mDocumentLocalPath, value, StringComparison.Ordinal ) )
				{
					return;
				}
				mDocumentLocalPath = value;
				IsChanged = true;
				RaisePropertyChanged( "DocumentLocalPath" );
			}
		}
		
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public DateTime? CreatedOn
		{
			get { return mCreatedOn; }
			set
			{
				// Lifted nullable equality means null equals null and null never equals a date, so
				// clearing a set date still counts as a change.
				if( mCreatedOn == value )
				{
					return;
				}
				mCreatedOn = value;
				IsChanged = true;
				RaisePropertyChanged( "CreatedOn" );
			}
		}

		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public string Title
		{
			get { return mTitle; }
			set
			{
				if( string.Equals( mTitle, value, StringComparison.Ordinal ) )
				{
					return;
				}
				mTitle = value;
				IsChanged = true;
				RaisePropertyChanged( "Title" );
			}
		}
	}
}
