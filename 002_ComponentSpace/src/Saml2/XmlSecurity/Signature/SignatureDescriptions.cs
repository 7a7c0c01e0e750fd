using System;
using System.Security.Cryptography;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.XmlSecurity.Signature
{
	/// <summary>
	/// Extends support to additional signatures.
	/// </summary>
	public static class SignatureDescriptions
	{
		/// <summary>
		/// Adds support for additional signature descriptions.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		public static void AddAlgorithms()
		{
			try
			{
				RsaPkcs1SignatureDescriptions.AddAlgorithms();
				RsaPssSignatureDescriptions.AddAlgorithms();
				EcDsaSignatureDescriptions.AddAlgorithms();
			}
			catch (Exception exception)
			{
				Diagnostics.Verbose(exception);
			}
		}
	}
}
