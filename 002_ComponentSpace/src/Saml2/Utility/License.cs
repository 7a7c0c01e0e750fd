using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Utility
{
	/// <summary>
	/// Checks that the SAML library is licensed before it is used.
	/// </summary>
	internal static class License
	{
		/// <summary>
		/// Checks the license.
		/// </summary>
		/// <remarks>
		/// No license is present, so the check always refuses.
		/// </remarks>
		/// <exception cref="SAMLLicenseException">Thrown because the SAML library is not licensed.</exception>
		public static void Check()
		{
			throw new SAMLLicenseException("The SAML library is not licensed.");
		}
	}
}
