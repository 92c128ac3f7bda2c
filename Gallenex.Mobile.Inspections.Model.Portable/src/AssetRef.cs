/*
 * Lets an Asset row or its Guid stand where an AssetRef is needed, through implicit conversions
 * into a PersistentReference mapped onto the Asset table.
 */
using System;
using System.Runtime.Serialization;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;
using SQLite;

namespace Gallenex.Mobile.Inspections.Model
{
	[Table("Asset")]
	[DataContract(Namespace = "")]
	[JsonObject( MemberSerialization.OptIn )]
	public sealed class AssetRef : PersistentReference<Asset>
	{
		public static implicit operator AssetRef( Asset from )
		{
		    // A null Asset gives null, not an empty wrapper.
		    return from == null ? null : new AssetRef( @from );
		}

		public static implicit operator AssetRef( Guid from )
		{
		    return new AssetRef( @from );
		}

		public AssetRef() { }
		public AssetRef( Asset a ) : base( a ) { }
		public AssetRef( Guid universalID ) : base( universalID ) { }
	}
}
