namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// Interface for the conditions of an assertion
	/// (AudienceRestriction and OneTimeUse).
	/// </summary>
	public interface ICondition
	{
	}
}
