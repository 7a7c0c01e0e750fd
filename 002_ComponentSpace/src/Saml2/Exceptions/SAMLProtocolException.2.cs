using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ComponentSpace.SAML2.Exceptions
{
	/// <summary>
	/// Defines the exception that is thrown when a protocol error occurs.
	/// </summary>
	[Serializable()]
	public class SAMLProtocolException : SAMLException
	{
		/// <summary>
		/// Initializes the class with a message.<
		/// </summary>
		/// <param name="message">The message describing the error.</param>
		public SAMLProtocolException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes the class with a message and an inner exception.
		/// </summary>
		/// <param name="message">The message describing the error.</param>
		/// <param name="innerException">The inner exception that caused the current exception.</param>
		public SAMLProtocolException(string message, Exception innerException) : base(message, innerException)
		{
		}
		
		/// <summary>
		/// Initializes the class with serialized data.
		/// </summary>
		/// <param name="info">Object that holds the serialized object data.</param>
		/// <param name="context">Contextual information about the source or destination.</param>
		public SAMLProtocolException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
