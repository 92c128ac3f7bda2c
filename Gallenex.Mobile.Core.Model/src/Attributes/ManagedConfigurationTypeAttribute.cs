/*
 * Property attribute that pairs a Type with a default value; both are set once by the constructor
 * and are read-only afterwards.
 */
using System;

namespace Gallenex.Mobile.Core.Model.Attributes
{
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class ManagedConfigurationTypeAttribute : Attribute
	{
		public Type SerializedType { get; }
		public object DefaultValue { get; }

		public ManagedConfigurationTypeAttribute(Type type, object defaultValue)
		{
			SerializedType = type;
			DefaultValue = defaultValue;
		}
	}
}
