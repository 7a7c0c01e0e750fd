namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// Interface for the statements of an assertion
	/// (AuthnStatement, AttributeStatement and AuthzDecisionStatement).
	/// </summary>
	public interface IStatement
	{
	}
}
