namespace ComponentSpace.Saml2.Bindings
{
    /// <summary>
    /// A composition of .NET HTTP client for SAML actions.
    /// </summary>
    public class SamlHttpClient
    {
        internal HttpClient? HttpClient { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="httpClient">The HTTP client.</param>
        public SamlHttpClient(HttpClient httpClient)
        {
            HttpClient = httpClient;
        }
    }
}
