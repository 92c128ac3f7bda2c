/*
 * Enumerates broker client kinds; None comes first, so it is the default value.
 */
namespace Gallenex.Mobile.Core.Model
{
	public enum BrokerClientType
	{
		None,
		SmartClient,
		Remote,
		Handheld,
		MobileRest,
		GraphQL,
		InteropRest
	}
}
