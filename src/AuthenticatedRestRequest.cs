/*
 * Exposes the session key that Execute sends as a Bearer Authorization header.
 */
namespace Veltalia.SocialApi
{
	abstract class AuthenticatedRestRequest : RestRequest
	{
		public string SessionKey {
			get {
				return _sessionKey;
			}
			set {
				 _sessionKey = value;
			}
		}
		
		protected AuthenticatedRestRequest()
		{
		}
	}
}
