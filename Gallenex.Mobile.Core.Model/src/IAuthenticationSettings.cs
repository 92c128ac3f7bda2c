/*
 * Contract of four read-write string settings: authority, redirect URI, client id, scope.
 */
namespace Gallenex.Mobile.Core.Model
{
	public interface IAuthenticationSettings
	{
		string AuthorityUri { get; set; }
		string RedirectUri { get; set; }
		string ClientId { get; set; }
		string Scope { get; set; }
	}
}
