namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The top-level SAML status codes.
    /// </summary>
    internal static class SamlStatusCode
    {
        public const string Success = "urn:oasis:names:tc:SAML:2.0:status:Success";
    }
}
