/*
 * Names four internal pending steps: sending or receiving SAML or logout responses.
 */
namespace ComponentSpace.Saml2.Session.State
{
	internal enum PendingAction
	{
		SendSamlResponse,
		ReceiveSamlResponse,
		SendLogoutResponse,
		ReceiveLogoutResponse
	}
}
