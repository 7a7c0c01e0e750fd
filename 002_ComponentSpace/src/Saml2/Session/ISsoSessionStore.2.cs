using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Session
{
	/// <summary>
	/// Interface for SSO session stores.
	/// </summary>
	public interface ISsoSessionStore
	{
		/// <summary>
		/// Gets the session ID.
		/// </summary>
		/// <value>
		/// The session ID.
		/// </value>
		string SessionID { get; }

		/// <summary>
		/// Loads the SSO session.
		/// </summary>
		/// <typeparam name="T">The object type.</typeparam>
		/// <returns>The object.</returns>
		Task<T> LoadAsync<T>();

		/// <summary>
		/// Saves the SSO session.
		/// </summary>
		/// <param name="ssoSession">The SSO session.</param>
		Task SaveAsync(object ssoSession);

		/// <summary>
		/// Refreshes the SSO session.
		/// </summary>
		/// <typeparam name="T">The object type.</typeparam>
		Task RefreshAsync<T>();

		/// <summary>
		/// Removes the SSO session.
		/// </summary>
		/// <typeparam name="T">The object type.</typeparam>
		Task RemoveAsync<T>();
	}
}
