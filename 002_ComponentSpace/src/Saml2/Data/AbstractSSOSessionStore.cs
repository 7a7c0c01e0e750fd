using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// Abstract store of SSO session state.
	/// </summary>
	public abstract class AbstractSSOSessionStore : ISSOSessionStore
	{
		#region ISSOSessionStore Members
		/// <summary>
		/// Load the SSO session state from the store.
		/// </summary>
		/// <param name="type">The type of the SSO session state.</param>
		/// <returns>The SSO session state.</returns>
		public abstract object Load(Type type);

		/// <summary>
		/// Save the SSO session state to the store.
		/// </summary>
		/// <param name="ssoSession">The SSO session state.</param>
		public abstract void Save(object ssoSession);

		/// <summary>
		/// Delete the SSO session state from the store.
		/// </summary>
		/// <param name="type">The type of the SSO session state.</param>
		public abstract void Delete(Type type);
		#endregion

		#region Protected Methods / Properties
		/// <summary>
		/// Serializes the SSO session state.
		/// </summary>
		/// <param name="ssoSession">The SSO session state.</param>
		/// <returns>The serialized SSO session state.</returns>
		/// <remarks>
		/// This method is static to allow easy generation of test session state.
		/// </remarks>
		public static byte[] Serialize(object ssoSession)
		{
			BinaryFormatter serializer = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
			serializer.Serialize(stream, ssoSession);
			stream.Seek(0, SeekOrigin.Begin);

			return stream.ToArray();
		}

		/// <summary>
		/// Deserializes the SSO session state.
		/// </summary>
		/// <param name="bytes">The serialized SSO session state.</param>
		/// <returns>The deserialized SSO session state.</returns>
		public static object Deserialize(byte[] bytes)
		{
			BinaryFormatter serializer = new BinaryFormatter();
			MemoryStream stream = new MemoryStream(bytes);

			return serializer.Deserialize(stream);
		}

		/// <summary>
		/// Creates the session ID for a given type discriminated by an SSO session ID if available.
		/// </summary>
		/// <param name="type">The type for which to create the session ID.</param>
		/// <returns>The session ID for the given type.</returns>
		/// <exception cref="SAMLEnvironmentException">The exception that is thrown when there is no SSO session ID.</exception>
		public virtual string CreateSessionIDForType(Type type)
		{
			string sessionID = SessionID;

			if(string.IsNullOrEmpty(sessionID))
				throw new SAMLEnvironmentException("A unique SSO session ID is required.");

			return string.Format("{0}:{1}", sessionID, type.Name);
		}

		/// <summary>
		/// Gets the SSO session ID.
		/// </summary>
		/// <value>The SSO session ID.</value>
		public virtual string SessionID
		{
			get {return SessionIDDelegates.SessionIDDelegate.Invoke();}
		}
		#endregion
	}
}
