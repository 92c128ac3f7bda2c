/*
 * Many-to-one attribute that passes an optional foreign key and inverse property name to its base.
 */
namespace SQLiteNetExtensions.Attributes
{
    public sealed class ReferencesOne : ManyToOneAttribute
    {
		public ReferencesOne(string foreignKey = null, string inverseProperty = null)
			: base (foreignKey, inverseProperty)
		{
        }
    }
}
