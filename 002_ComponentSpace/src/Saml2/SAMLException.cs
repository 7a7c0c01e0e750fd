/*
 * Base exception for the library's SAML failures; each constructor passes the new instance to
 * Diagnostics.Verbose, and so does every derived exception.
 */
using System;

namespace ComponentSpace.SAML2
{
	/// <summary>
	/// SAML exception.
	/// </summary>
	[Serializable]
	public class SAMLException : ApplicationException
	{
		internal SAMLException(string message) : base(message)
		{
			Diagnostics.Verbose (this);
		}
		
		internal SAMLException(string message, Exception innerException)
			: base (message, innerException)
		{
			Diagnostics.Verbose (this);
		}
	}
}
