/*
 * Lets a DataCollectionSet or its Guid be used wherever a DataCollectionSetRef is expected, via
 * implicit conversions into a PersistentReference mapped onto the DataCollectionSet table.
 */
using System;
using System.Runtime.Serialization;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;
using SQLite;

namespace Gallenex.Mobile.Inspections.Model
{
	[Table("DataCollectionSet")]
	[DataContract(Namespace = "")]
	[JsonObject( MemberSerialization.OptIn )]
	public sealed class DataCollectionSetRef : PersistentReference<DataCollectionSet>
	{
		public static implicit operator DataCollectionSetRef( DataCollectionSet from )
		{
		    // Null converts to null; the Guid conversion below always builds a wrapper, since a
		    // Guid cannot be null.
		    return from == null ? null : new DataCollectionSetRef( @from );
		}

		public static implicit operator DataCollectionSetRef( Guid from )
		{
		    return new DataCollectionSetRef( @from );
		}

		public DataCollectionSetRef() { }
		public DataCollectionSetRef( DataCollectionSet dcs ) : base( dcs ) { }
		public DataCollectionSetRef( Guid universalID ) : base( universalID ) { }
	}
}
