/*
 * Json.NET creation converter for Persistent types. Create builds a new T with Loading set, and
 * the base reader fills it in, so setters run while Loading is true. ReadJson then clears Loading
 * and IsChanged, so deserialized objects start out unmodified.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;


namespace Gallenex.Mobile.Core.Model.Json
{
	public class PersistentTypeConverter<T> : CustomCreationConverter<T> where T : Persistent, new()
	{
		public override bool CanConvert(Type objectType)
		{
			return base.CanConvert(objectType);
		}

		public override T Create(Type objectType)
		{
			T persistent = new T();
			persistent.Loading = true;
			return persistent;
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{           
			T data = base.ReadJson(reader, objectType, existingValue, serializer) as T;
            // A null result, such as from JSON null, is returned unchanged.
            if (data != null)
            {
                data.Loading = false;
                data.IsChanged = false;
            }
			return data;
		}
    }
}
