namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// Represents the method that returns the application session ID.
	/// </summary>
	public delegate string SessionIDDelegate();
}
