namespace ComponentSpace.Saml2.Session.State
{
	/// <summary>
	/// Represents a SAML SP session state.
	/// </summary>
	class ServiceProviderSessionState : ProviderSessionState
	{
	}
}
