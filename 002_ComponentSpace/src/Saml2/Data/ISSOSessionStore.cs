using System;

namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// Defines the interface for an SSO session store.
	/// </summary>
	public interface ISSOSessionStore
	{
		/// <summary>
		/// Gets the session ID. It may be null for a new session.
		/// </summary>
		string SessionID { get; }

		/// <summary>
		/// Loads the SSO session.
		/// </summary>
		/// <param name="type">The type of the stored data.</param>
		/// <returns>The SSO session.</returns>
		object Load(Type type);

		/// <summary>
		/// Saves the SSO session.
		/// </summary>
		/// <param name="ssoSession">The SSO session.</param>
		void Save(object ssoSession);

		/// <summary>
		/// Deletes the SSO session.
		/// </summary>
		/// <param name="type">The type of the stored data.</param>
		void Delete(Type type);
	}
}
