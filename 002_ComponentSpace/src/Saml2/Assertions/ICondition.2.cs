namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// Interface for the conditions of an assertion
	/// (AudienceRestriction, OneTimeUse and ProxyRestriction).
	/// </summary>
	public interface ICondition
	{
	}
}
