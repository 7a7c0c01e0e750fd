namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// Defines the pending actions.
	/// </summary>
	internal enum PendingAction
	{
		SendSamlResponse,
		ReceiveSamlResponse,
		SendLogoutResponse,
		ReceiveLogoutResponse
	}
}
