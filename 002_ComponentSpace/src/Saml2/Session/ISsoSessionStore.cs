namespace ComponentSpace.Saml2.Session
{
    using System.Threading.Tasks;

    /// <summary>
    /// Represents a store for SSO session state.
    /// </summary>
    public interface ISsoSessionStore
    {
        /// <summary>
        /// Gets the SSO session ID that identifies the SSO session.
        /// </summary>
        string SessionID { get; }

        /// <summary>
        /// Loads the SSO session associated with this session ID.
        /// </summary>
        Task<T> LoadAsync<T>();

        /// <summary>
        /// Saves the SSO session.
        /// </summary>
        Task SaveAsync(object ssoSession);

        /// <summary>
        /// Refreshes the SSO session.
        /// </summary>
        Task RefreshAsync<T>();

        /// <summary>
        /// Removes the SSO session.
        /// </summary>
        Task RemoveAsync<T>();
    }
}
