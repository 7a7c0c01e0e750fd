using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace ComponentSpace.SAML2.Utility
{
    static class Certificate
    {
        /// <summary>
        /// Create the specified private key using Microsoft Enhanced RSA and AES Cryptographic Provider type if necessary.
        /// </summary>
        /// <param name="key">The RSA key.</param>
        /// <returns>The RSA key using Microsoft Enhanced RSA and AES Cryptographic Provider.</returns>
        private static RSACryptoServiceProvider UseMicrosoftEnhancedRSAandAESCryptographicProvider(RSACryptoServiceProvider key)
        {
            // Is it already using Microsoft Enhanced RSA and AES Cryptographic Provider?
            if (key.CspKeyContainerInfo.ProviderType == ApiConstants.ProviderTypeMicrosoftEnhancedRSAandAESCryptographicProvider)
            {
                return key;
            }
            else
            {
                Diagnostics.Verbose("Specifying the cryptographic service provider type {0} instead of type {1} for the private key.",
                    ApiConstants.ProviderTypeMicrosoftEnhancedRSAandAESCryptographicProvider, key.CspKeyContainerInfo.ProviderType);

                try
                {
                    CspParameters cspParameters = new CspParameters();
                    cspParameters.ProviderType = ApiConstants.ProviderTypeMicrosoftEnhancedRSAandAESCryptographicProvider;
                    cspParameters.KeyContainerName = key.CspKeyContainerInfo.KeyContainerName;
                    cspParameters.KeyNumber = (int)key.CspKeyContainerInfo.KeyNumber;
                    cspParameters.Flags = CspProviderFlags.UseExistingKey;

                    if (key.CspKeyContainerInfo.MachineKeyStore)
                    {
                        cspParameters.Flags |= CspProviderFlags.UseMachineKeyStore;
                    }

                    return new RSACryptoServiceProvider(cspParameters);
                }
                catch (Exception exception)
                {
                    Diagnostics.Verbose(exception);

                    return key;
                }
            }
        }

        /// <summary>
        /// Returns an asymmetric private key for the X.509 certificate.
        /// </summary>
        /// <param name="x509Certificate">The X.509 certificate.</param>
        /// <returns>The asymmetric private key, if found; null otherwise.</returns>
        public static AsymmetricAlgorithm GetPrivateKey(X509Certificate2 x509Certificate)
        {
            return x509Certificate.GetRSAPrivateKey();
        }

        /// <summary>
        /// Returns an asymmetric public key for the X.509 certificate.
        /// </summary>
        /// <param name="x509Certificate">The X.509 certificate.</param>
        /// <returns>The asymmetric public key, if found; null otherwise.</returns>
        public static AsymmetricAlgorithm GetPublicKey(X509Certificate2 x509Certificate)
        {
            return x509Certificate.GetRSAPublicKey();
        }
    }
}
