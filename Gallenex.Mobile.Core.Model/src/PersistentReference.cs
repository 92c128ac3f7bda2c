/*
 * Carries only the UniversalID of another Persistent type T, so a reference to an entity holds
 * none of its data; implicit conversions build one from either T or Guid.
 */
namespace Gallenex.Mobile.Core.Model
{
   using System;
   using System.Runtime.Serialization;
   using Newtonsoft.Json;

   [DataContract(Namespace = "")]
   [JsonObject(MemberSerialization.OptIn)]
   public class PersistentReference<T> : Persistent where T : Persistent
   {
      #region Constructors

      public PersistentReference()
      {
      }

      public PersistentReference(Guid? universalID)
      {
         if (universalID == null)
         {
            throw new ArgumentNullException(nameof(universalID));
         }

         this.UniversalID = universalID.Value;
      }

      /// <summary>
      /// A null toSet passes a null Guid to the other constructor, which throws
      /// ArgumentNullException naming universalID.
      /// </summary>
      public PersistentReference(T toSet) : this(toSet?.UniversalID)
      {
      }

      #endregion

      #region Public Operators

      public static implicit operator PersistentReference<T>(T from) => new PersistentReference<T>(from);
      /// <summary>
      /// A Guid always converts to a non-null Guid?, so this conversion never throws, unlike the
      /// one from T.
      /// </summary>
      public static implicit operator PersistentReference<T>(Guid from) => new PersistentReference<T>(from);

      #endregion
   }
}
