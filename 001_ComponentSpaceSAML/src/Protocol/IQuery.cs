namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Marks the queries a SAML request holds.
	/// </summary>
	public interface IQuery
	{
	}
}
