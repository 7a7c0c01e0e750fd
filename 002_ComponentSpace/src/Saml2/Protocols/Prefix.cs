namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The namespace prefixes of SAML protocol messages.
    /// </summary>
    internal static class Prefix
    {
        public const string Protocol = "samlp";
    }
}
