/*
 * Enumerates http and https, each tagged with an uppercase Description label.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Gallenex.Mobile.Core.Model
{
	public enum Protocol
	{
		[Description( "HTTP" )]
		http,
		[Description( "HTTPS" )]
		https,
	}
}
