using System;
using System.Runtime.Serialization;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;
using SQLite;

namespace Gallenex.Mobile.Inspections.Model
{
	/// <summary>
	/// A reference type over the Indicator table. The DataContract attribute keeps IsDeleted in the
	/// server array.
	/// </summary>
	[Table("Indicator")]
	[DataContract(Namespace = "")]   //this line is MANDATORY else it does not send the IsDeleted property for each object in the array received from the server
	[JsonObject( MemberSerialization.OptIn )]
	public sealed class IndicatorRef : PersistentReference<Indicator>
	{
		public static implicit operator IndicatorRef( Indicator from )
		{
		    return from == null ? null : new IndicatorRef( @from );
		}

		/// <summary>
		/// Always wraps the Guid, so the result is never null, unlike the conversion from
		/// Indicator.
		/// </summary>
		public static implicit operator IndicatorRef( Guid from )
		{
		    return new IndicatorRef( @from );
		}

		public IndicatorRef() { }
		public IndicatorRef( Indicator i ) : base( i ) { }
		public IndicatorRef( Guid universalID ) : base( universalID ) { }
	}
}
