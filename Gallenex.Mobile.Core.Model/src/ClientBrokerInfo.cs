/*
 * Describes the client to a broker, giving its type, version, build, requested language, machine,
 * user and process, and serializes only properties marked with JsonProperty.
 */
namespace Gallenex.Mobile.Core.Model
{
	using Gallenex.Mobile.Core.Model.Attributes;
	using Newtonsoft.Json;

	[JsonObject(MemberSerialization.OptIn)]
	public sealed class ClientBrokerInfo
	{
		/// <summary>
		/// NullValueHandling.Ignore only drops null values, so the non-nullable ClientType, Build
		/// and ProcessID are always written.
		/// </summary>
		[JsonUploadProperty]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public BrokerClientType ClientType { get; set; }
		[JsonUploadProperty]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]

		public string Version { get; set; }
		[JsonUploadProperty]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int Build { get; set; }
		[JsonUploadProperty]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string LanguageRequested { get; set; }
		[JsonUploadProperty]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string MachineName { get; set; }
		[JsonUploadProperty]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string UserName { get; set; }
		[JsonUploadProperty]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int ProcessID { get; set; }
	}
}
