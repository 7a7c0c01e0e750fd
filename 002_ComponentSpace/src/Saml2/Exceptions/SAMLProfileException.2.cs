using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ComponentSpace.SAML2.Exceptions
{
	/// <summary>
	/// Defines the exception that is thrown when a profile error occurs.
	/// </summary>
	[Serializable()]
	public class SAMLProfileException : SAMLException
	{
		/// <summary>
		/// Initializes the class with a message.<
		/// </summary>
		/// <param name="message">The message describing the error.</param>
		public SAMLProfileException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes the class with a message and an inner exception.
		/// </summary>
		/// <param name="message">The message describing the error.</param>
		/// <param name="innerException">The inner exception that caused the current exception.</param>
		public SAMLProfileException(string message, Exception innerException) : base(message, innerException)
		{
		}
		
		/// <summary>
		/// Initializes the class with serialized data.
		/// </summary>
		/// <param name="info">Object that holds the serialized object data.</param>
		/// <param name="context">Contextual information about the source or destination.</param>
		public SAMLProfileException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
