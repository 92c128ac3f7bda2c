/*
 * Declares two attributes: a class attribute with an optional settable ClassName, and a property
 * marker allowed once per property and not inherited.
 */
using System;

namespace Gallenex.Mobile.Core.Model.Attributes
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreatesUploadTransactionAttribute : Attribute
	{
		public string ClassName { get; set; }

		public CreatesUploadTransactionAttribute()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class JsonUploadPropertyAttribute : Attribute
	{
		public JsonUploadPropertyAttribute()
		{
		}
	}
}
