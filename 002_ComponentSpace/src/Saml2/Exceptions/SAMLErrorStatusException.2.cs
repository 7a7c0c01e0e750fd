using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using ComponentSpace.SAML2.Protocols;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Exceptions
{
	/// <summary>
	/// Indicates an error response status has been returned.
	/// </summary>
	[Serializable()]
	public class SAMLErrorStatusException : SAMLException
	{
		/// <summary>
		/// Initializes the class with a message and status.
		/// </summary>
		/// <param name="message">The message describing the error.</param>
		/// <param name="status">The error status.</param>
		public SAMLErrorStatusException(string message, Status status) : base(message)
		{
			this.status = status;
		}

		/// <summary>
		/// Initializes the class with a message, an inner exception, and status.
		/// </summary>
		/// <param name="message">The message describing the error.</param>
		/// <param name="innerException">The inner exception that caused the current exception.</param>
		/// <param name="status">The error status.</param>
		public SAMLErrorStatusException(string message, Exception innerException, Status status) : base(message, innerException)
		{
			this.status = status;
		}
		
		/// <summary>
		/// Initializes the class with serialized data.
		/// </summary>
		/// <param name="info">Object that holds the serialized object data.</param>
		/// <param name="context">Contextual information about the source or destination.</param>
		public SAMLErrorStatusException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			foreach(SerializationEntry entry in info)
			{
				if(entry.Name == typeof(Status).Name)
				{
					status = new Status(Xml.LoadDocument(info.GetString(typeof(Status).Name)).DocumentElement);
				}
			}
		}

		#region Public Properties
		/// <summary>
		/// Gets the error status.
		/// </summary>
		public Status Status
		{
			get {return status;}
		}
		
		/// <summary>
		/// Sets the <see cref="SerializationInfo"/> with information about the exception.
		/// </summary>
		/// <param name="info">All of the object data needed to serialize or deserialize the object.</param>
		/// <param name="context">The source and destination of the serialized stream.</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			if(status != null)
			{
				info.AddValue(typeof(Status).Name, status.ToXml().OuterXml);
			}
		}
		#endregion

		#region Private Fields
		private Status status;
		#endregion
	}
}
