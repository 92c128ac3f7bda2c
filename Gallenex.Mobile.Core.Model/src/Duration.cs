/*
 * A quantity with its unit of measure, given both as an id and as text, plus a precision; only
 * these four properties are serialized.
 */
namespace Gallenex.Mobile.Core.Model
{
	using Newtonsoft.Json;

	[JsonObject(MemberSerialization.OptIn)]
	public sealed class Duration
	{
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public double Quantity { get; set; }
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string UomID { get; set; }
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string UomText { get; set; }
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int Precision { get; set; }
	}
}
