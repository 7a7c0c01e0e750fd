namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The SAML metadata constants.
	/// </summary>
	internal static class Saml2Constants
	{
		public const string METADATA_NS = "urn:oasis:names:tc:SAML:2.0:metadata";
	}
}
