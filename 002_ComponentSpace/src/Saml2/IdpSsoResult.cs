namespace ComponentSpace.Saml2
{
    /// <summary>
    /// Identity provider SSO result.
    /// </summary>
    internal class IdpSsoResult : IIdpSsoResult
    {
        /// <summary>
        /// Gets the correlation ID.
        /// </summary>
        public string? CorrelationID { get; internal set; }

        /// <summary>
        /// Gets the partner name.
        /// </summary>
        /// <remarks>
        /// The partner name can be used to listen for events and display a user-friendly name for the partner when there's no control over the partner name, e.g. sent by an identity provider partner.
        /// </remarks>
        public string? PartnerName { get; internal set; }

        /// <summary>
        /// Gets the SSO options.
        /// </summary>
        public ISsoOptions? SsoOptions { get; internal set; }
    }
}
