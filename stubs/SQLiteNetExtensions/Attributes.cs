// Replacement for the attributes of SQLiteNetExtensions 2.x (not served): the relationship attributes the
// models put on their navigation properties. Relationship properties derive from SQLite.IgnoreAttribute, so
// sqlite-net does not map them; foreign keys derive from IndexedAttribute, so their columns are indexed.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1 << 1,
        CascadeInsert = 1 << 2,
        CascadeDelete = 1 << 3,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    /// <summary>
    /// Only the ManyToOne, OneToMany and TextBlob relationships derive from this in this stub,
    /// while SQLiteNetExtensions also has OneToOne and ManyToMany relationship attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        protected RelationshipAttribute(string foreignKey, string inverseForeignKey, string inverseProperty)
        {
            ForeignKey = foreignKey;
            InverseForeignKey = inverseForeignKey;
            InverseProperty = inverseProperty;
        }

        public string ForeignKey { get; }
        public string InverseForeignKey { get; }
        public string InverseProperty { get; }
        public virtual CascadeOperation CascadeOperations { get; set; }
        public bool ReadOnly { get; set; }

        public bool IsCascadeRead => CascadeOperations.HasFlag(CascadeOperation.CascadeRead);
        public bool IsCascadeInsert => CascadeOperations.HasFlag(CascadeOperation.CascadeInsert);
    }

    public class ManyToOneAttribute : RelationshipAttribute
    {
        public ManyToOneAttribute(string foreignKey = null, string inverseProperty = null)
            : base(foreignKey, null, inverseProperty)
        {
        }
    }

    public class OneToManyAttribute : RelationshipAttribute
    {
        public OneToManyAttribute(string inverseForeignKey = null, string inverseProperty = null)
            : base(null, inverseForeignKey, inverseProperty)
        {
        }
    }

    public class TextBlobAttribute : RelationshipAttribute
    {
        public TextBlobAttribute(string textProperty)
            : base(null, null, null)
        {
            TextProperty = textProperty;
        }

        public string TextProperty { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }
}
