/*
 * Exception for encryption failures; both constructors only forward to SAMLException, which passes
 * the instance to Diagnostics.Verbose.
 */
using System;

namespace ComponentSpace.SAML2
{
	/// <summary>
	/// SAML encryption exception.
	/// </summary>
	[Serializable]
	public class SAMLEncryptionException : SAMLException
	{
		internal SAMLEncryptionException(string message) : base(message)
		{
		}

		internal SAMLEncryptionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
