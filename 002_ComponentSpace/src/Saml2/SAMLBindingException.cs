/*
 * Exception for binding failures; both constructors only forward to SAMLException, which passes
 * the instance to Diagnostics.Verbose.
 */
using System;

namespace ComponentSpace.SAML2
{
	/// <summary>
	/// SAML binding exception.
	/// </summary>
	[Serializable]
	public class SAMLBindingException : SAMLException
	{
		internal SAMLBindingException(string message) : base(message)
		{
		}

		internal SAMLBindingException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
