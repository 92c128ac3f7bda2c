/*
 * Holds a broker server's connection details: address, instance, port, health, service URLs,
 * protocol and supported connections, with no JsonObject opt-in on the class.
 */
namespace Gallenex.Mobile.Core.Model
{
	using System.Collections.Generic;
	using Gallenex.Mobile.Core.Model.Attributes;
	using Newtonsoft.Json;
	using SQLite;
	using SQLiteNetExtensions.Attributes;

	public sealed class BrokerServerInfo
	{
		/// <summary>
		/// Starts as an empty list, so it is not null unless a caller assigns null.
		/// </summary>
		public List<SupportedConnection> SupportedConnections { get; set; } = new List<SupportedConnection>();
		public string Address { get; set; }
		public string Instance { get; set; }
		public int Port { get; set; }
		public int Health { get; set; }
		public string WebMonitorURL { get; set; }
		public string RemoteServiceURL { get; set; }
		public string MobileServiceURL { get; set; }
		public Protocol ClientCommunicationMode { get; set; }
		public string OtherLanguagesAvailable { get; set; }

	}
}
