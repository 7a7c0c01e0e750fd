using System.Security.Cryptography.X509Certificates;

namespace ComponentSpace.Saml2.Certificates
{
    /// <summary>
    /// A collection of certificate validators.
    /// </summary>
    public class CertificateValidators
    {
        readonly IEnumerable<ICertificateValidator> certificateValidators;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="certificateValidators">The certificate validators.</param>
        public CertificateValidators(IEnumerable<ICertificateValidator> certificateValidators)
        {
            this.certificateValidators = certificateValidators;
        }

        /// <summary>
        /// Validate an X.509 certificate.
        /// </summary>
        /// <seealso cref="ICertificateValidator.Validate(X509Certificate2)"/>
        public virtual bool Validate(X509Certificate2 x509Certificate)
        {
            foreach (ICertificateValidator certificateValidator in certificateValidators)
            {
                if (!certificateValidator.Validate(x509Certificate))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
