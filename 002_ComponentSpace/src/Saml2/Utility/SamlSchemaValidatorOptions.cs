namespace ComponentSpace.Saml2.Utility
{
	/// <summary>
	/// Provides options for the <see cref="SamlSchemaValidator"/>.
	/// </summary>
	public class SamlSchemaValidatorOptions
	{
	}
}
