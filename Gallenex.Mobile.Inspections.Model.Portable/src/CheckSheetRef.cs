using System;
using System.Runtime.Serialization;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;
using SQLite;

namespace Gallenex.Mobile.Inspections.Model
{
	/// <summary>
	/// A lightweight reference mapped to the same CheckSheet table, so other records can link to a
	/// check sheet without holding the full object.
	/// </summary>
	[Table("CheckSheet")]
	[DataContract(Namespace = "")]   //this line is MANDATORY else it does not send the IsDeleted property for each object in the array received from the server
	[JsonObject( MemberSerialization.OptIn )]
	public sealed class CheckSheetRef : PersistentReference<CheckSheet>
	{
		/// <summary>
		/// A null CheckSheet converts to a null reference rather than to an empty wrapper.
		/// </summary>
		public static implicit operator CheckSheetRef( CheckSheet from )
		{
		    return from == null ? null : new CheckSheetRef( @from );
		}

		/// <summary>
		/// Converting from a Guid always gives a non-null reference, whatever the Guid value.
		/// </summary>
		public static implicit operator CheckSheetRef( Guid from )
		{
		    return new CheckSheetRef( @from );
		}

		public CheckSheetRef() { }
		public CheckSheetRef( CheckSheet cs ) : base( cs ) { }
		public CheckSheetRef( Guid universalID ) : base( universalID ) { }
	}
}
