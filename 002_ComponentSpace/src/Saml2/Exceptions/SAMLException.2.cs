using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Exceptions
{
	/// <summary>
	/// Defines the base exception that is thrown when an error occurs.
	/// </summary>
	[Serializable()]
	public class SAMLException : ApplicationException
	{
		/// <summary>
		/// Initializes the class with a message.<
		/// </summary>
		/// <param name="message">The message describing the error.</param>
		public SAMLException(string message) : base(message)
		{
			Diagnostics.Verbose(this);
		}

		/// <summary>
		/// Initializes the class with a message and an inner exception.
		/// </summary>
		/// <param name="message">The message describing the error.</param>
		/// <param name="innerException">The inner exception that caused the current exception.</param>
		public SAMLException(string message, Exception innerException) : base(message, innerException)
		{
			Diagnostics.Verbose(this);
		}
		
		/// <summary>
		/// Initializes the class with serialized data.
		/// </summary>
		/// <param name="info">Object that holds the serialized object data.</param>
		/// <param name="context">Contextual information about the source or destination.</param>
		public SAMLException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
