using System;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ComponentSpace.SAML2.Exceptions
{
	/// <summary>
	/// Defines the exception that is thrown when a schema validation error occurs.
	/// </summary>
	[Serializable()]
	public class SAMLSchemaValidationException : SAMLException
	{
		/// <summary>
		/// Initializes the class with a message.<
		/// </summary>
		/// <param name="message">The message describing the error.</param>
		public SAMLSchemaValidationException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes the class with a message, warnings, and errors.<
		/// </summary>
		/// <param name="message">The message describing the first error.</param>
		/// <param name="warnings">The warnings.</param>
		/// <param name="errors">The errors.</param>
		public SAMLSchemaValidationException(string message, IList<XmlSchemaException> warnings, IList<XmlSchemaException> errors) : base(message)
		{
			this.warnings = warnings;
			this.errors = errors;
		}

		/// <summary>
		/// Initializes the class with a message and an inner exception.
		/// </summary>
		/// <param name="message">The message describing the error.</param>
		/// <param name="innerException">The inner exception that caused the current exception.</param>
		public SAMLSchemaValidationException(string message, Exception innerException) : base(message, innerException)
		{
		}
		
		/// <summary>
		/// Initializes the class with serialized data.
		/// </summary>
		/// <param name="info">Object that holds the serialized object data.</param>
		/// <param name="context">Contextual information about the source or destination.</param>
		public SAMLSchemaValidationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			warnings = (IList<XmlSchemaException>)info.GetValue("warnings", typeof(IList<XmlSchemaException>));
			errors = (IList<XmlSchemaException>)info.GetValue("errors", typeof(IList<XmlSchemaException>));
		}

		/// <summary>
		/// Sets the serialization information with the exception data.
		/// </summary>
		/// <param name="info">Object that holds the serialized object data.</param>
		/// <param name="context">Contextual information about the source or destination.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("warnings", warnings, typeof(IList<XmlSchemaException>));
			info.AddValue("errors", errors, typeof(IList<XmlSchemaException>));
		}

		#region Public Properties
		/// <summary>
		/// Gets the XML schema validation warnings that caused the exception.
		/// </summary>
		public IList<XmlSchemaException> Warnings
		{
			get {return warnings;}
		}

		/// <summary>
		/// Gets the XML schema validation errors that caused the exception.
		/// </summary>
		public IList<XmlSchemaException> Errors
		{
			get {return errors;}
		}
		#endregion

		#region Private Fields
		private IList<XmlSchemaException> warnings;
		private IList<XmlSchemaException> errors;
		#endregion
	}
}
