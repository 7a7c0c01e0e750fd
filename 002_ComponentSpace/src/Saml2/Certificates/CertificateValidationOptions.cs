using System;
using System.Security.Cryptography.X509Certificates;
using ComponentSpace.Saml2.Configuration;

namespace ComponentSpace.Saml2.Certificates
{
    /// <summary>
    /// Provides options to be used by the ASP.NET Core X.509 certificate validator.
    /// </summary>
    public class CertificateValidationOptions
    {
        /// <summary>
        /// Gets or sets whether to enable the chain check.
        /// </summary>
        public bool EnableChainCheck { get; set; }

        /// <summary>
        /// Gets or sets whether to enable the not-before check.
        /// </summary>
        public bool EnableNotBeforeCheck { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to enable the not-after check.
        /// </summary>
        public bool EnableNotAfterCheck { get; set; } = true;

        /// <summary>
        /// Gets or sets the X.509 revocation mode.
        /// </summary>
        public X509RevocationMode RevocationMode { get; set; }

        /// <summary>
        /// Gets or sets the X.509 revocation flags.
        /// </summary>
        public X509RevocationFlag RevocationFlag { get; set; }

        /// <summary>
        /// Gets or sets the X.509 verification flags.
        /// </summary>
        public X509VerificationFlags VerificationFlags { get; set; }

        /// <summary>
        /// Gets or sets the chain validation timeout when downloading certificate revocation lists.
        /// </summary>
        public TimeSpan UrlRetrievalTimeout { get; set; } = new TimeSpan(0, 0, 30);
    }
}
