using System;
using System.Runtime.Serialization;

namespace ComponentSpace.SAML2.Exceptions
{
	/// <summary>The SAML not supported exception is thrown when a feature is not supported.</summary>
	[Serializable]
	public class SAMLNotSupportedException : SAMLException
	{
		/// <summary>Initialize a new instance of the SAMLNotSupportedException class.</summary>
		/// <param name="message">The message.</param>
		public SAMLNotSupportedException(string message) : base(message)
		{
		}

		/// <summary>Initialize a new instance of the SAMLNotSupportedException class.</summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public SAMLNotSupportedException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>Initialize a new instance of the Exception class with serialized data.</summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		public SAMLNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
