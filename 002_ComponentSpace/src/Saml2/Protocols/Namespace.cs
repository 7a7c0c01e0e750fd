namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The namespace URIs of SAML protocol messages.
    /// </summary>
    internal static class Namespace
    {
        public const string Protocol = "urn:oasis:names:tc:SAML:2.0:protocol";
    }
}
