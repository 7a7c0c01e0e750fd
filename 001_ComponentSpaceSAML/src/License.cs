namespace ComponentSpace.SAML
{
    /// <summary>
    /// The License class checks that the SAML library is licensed before it is used.
    /// </summary>
    internal static class License
    {
        /// <summary>
        /// Check the licence.
        /// </summary>
        /// <remarks>
        /// No licence is present, so the check always refuses.
        /// </remarks>
        /// <exception cref="SAMLLicenseException">Thrown because the library is not licensed.</exception>
        public static void CheckLicense()
        {
            throw new SAMLLicenseException("The SAML library is not licensed.");
        }
    }
}
