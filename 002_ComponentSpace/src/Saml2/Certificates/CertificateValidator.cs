/*
 * Decides whether an X.509 certificate is acceptable by running up to three checks in order, each
 * switched by the options: not-before, not-after, then chain building. The first check that fails
 * stops the evaluation, logs its reason at debug level and yields false; if none fails, the result
 * is true. Chain building is skipped for certificates whose subject and issuer names match, and
 * the X509Chain policy is filled from the options captured at construction.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using ComponentSpace.Saml2.Utility;
using Microsoft.Extensions.Options;

namespace ComponentSpace.Saml2.Certificates
{
    /// <summary>
    /// Implements an X.509 certificate validator.
    /// </summary>
    public class CertificateValidator : ICertificateValidator
    {
        readonly ILogger<CertificateValidator> logger;
        readonly CertificateValidationOptions certificateValidationOptions;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="certificateValidationOptions">The certificate validation options.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public CertificateValidator(IOptionsMonitor<CertificateValidationOptions> certificateValidationOptions, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<CertificateValidator>();
            // CurrentValue is read only once, so option changes made after construction are not
            // seen by this instance.
            this.certificateValidationOptions = certificateValidationOptions.CurrentValue;
        }

        /// <summary>
        /// Validate an X.509 certificate.
        /// </summary>
        /// <param name="x509Certificate">The X.509 certificate.</param>
        /// <returns>True if the X.509 certificate is valid; otherwise, false.</returns>
        public virtual bool Validate(X509Certificate2 x509Certificate)
        {
            bool isValid = false;

            logger.LogDebug($"The X.509 certificate with subject name {x509Certificate.Subject}, serial number {x509Certificate.SerialNumber} and thumbprint {x509Certificate.Thumbprint} is being validated.");

            // DateTime.Now is local time, and X509Certificate2.NotBefore and NotAfter are also
            // returned in local time, so the comparisons line up.
            if (certificateValidationOptions.EnableNotBeforeCheck && x509Certificate.NotBefore > DateTime.Now)
            {
                logger.LogDebug($"The certificate won't be valid until {x509Certificate.NotBefore}.");
            }
            else if (certificateValidationOptions.EnableNotAfterCheck && x509Certificate.NotAfter < DateTime.Now)
            {
                logger.LogDebug($"The certificate expired on {x509Certificate.NotAfter}.");
            }
            else if (certificateValidationOptions.EnableChainCheck && !IsSelfSigned(x509Certificate) && !ValidateChain(x509Certificate))
            {
                logger.LogDebug("The certificate chain failed to validate.");
            }
            else
            {
                // With all three Enable flags false, no branch above can match, so any certificate
                // reaches this line.
                isValid = true;
            }

            if (isValid)
            {
                logger.LogDebug($"The certificate has been validated and expires on {x509Certificate.NotAfter}.");
            }

            return isValid;
        }

        bool IsSelfSigned(X509Certificate2 x509Certificate)
        {
            // The decision rests only on comparing the subject and issuer distinguished-name
            // strings, ignoring case; for example, "CN=a" and "cn=A" count as equal.
            return x509Certificate.Subject.Equals(x509Certificate.Issuer, StringComparison.OrdinalIgnoreCase);
        }

        bool ValidateChain(X509Certificate2 x509Certificate)
        {
            // The true argument makes X509Chain use the machine context, and the using block
            // disposes the chain and its native resources after the build.
            using (X509Chain x509Chain = new X509Chain(true))
            {
                x509Chain.ChainPolicy.RevocationMode = certificateValidationOptions.RevocationMode;
                x509Chain.ChainPolicy.RevocationFlag = certificateValidationOptions.RevocationFlag;
                x509Chain.ChainPolicy.VerificationFlags = certificateValidationOptions.VerificationFlags;
                x509Chain.ChainPolicy.UrlRetrievalTimeout = certificateValidationOptions.UrlRetrievalTimeout;

                // Build returns false when any policy check fails, for example revocation under
                // the configured mode. The status of each element is logged either way before the
                // result is returned.
                bool isValid = x509Chain.Build(x509Certificate);

                LogChainStatus(x509Chain);

                return isValid;
            }
        }

        void LogChainStatus(X509Chain x509Chain)
        {
            // The guard skips the per-element loops and message formatting when debug logging is
            // off.
            if (logger.IsEnabled(LogLevel.Debug))
            {
                foreach (X509ChainElement x509ChainElement in x509Chain.ChainElements)
                {
                    logger.LogDebug($"The certificate chain includes the X.509 certificate with subject name {x509ChainElement.Certificate.Subject}, serial number {x509ChainElement.Certificate.SerialNumber} and thumbprint {x509ChainElement.Certificate.Thumbprint}.");

                    foreach (X509ChainStatus x509ChainStatus in x509ChainElement.ChainElementStatus)
                    {
                        logger.LogDebug($"The status of certificate is: {x509ChainStatus.Status} ({x509ChainStatus.StatusInformation}).");
                    }
                }
            }
        }
    }
}
