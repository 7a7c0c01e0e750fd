using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ComponentSpace.SAML2.Utility
{
	static public class CertificateHelper
	{
		/// <summary>
		/// Converts the RSA private key to use the Microsoft Enhanced RSA and AES Cryptographic Provider, if necessary.
		/// </summary>
		/// <param name="key">The RSA private key.</param>
		/// <returns>The RSA private key.</returns>
		private static RSACryptoServiceProvider UseMicrosoftEnhancedRSAandAESCryptographicProvider(RSACryptoServiceProvider key)
		{
			// Check if the Microsoft Enhanced RSA and AES Cryptographic Provider is already being used.
			if (key.CspKeyContainerInfo.ProviderType == 24)
				return key;

			Diagnostics.Verbose("Specifying the cryptographic service provider type {0} instead of type {1} for the private key.", 24, key.CspKeyContainerInfo.ProviderType);

			try
			{
				CspParameters cspParameters = new CspParameters();
				cspParameters.ProviderType = 24;
				cspParameters.KeyContainerName = key.CspKeyContainerInfo.KeyContainerName;
				cspParameters.KeyNumber = (int) key.CspKeyContainerInfo.KeyNumber;
				cspParameters.Flags = CspProviderFlags.UseExistingKey;

				if (key.CspKeyContainerInfo.MachineKeyStore)
					cspParameters.Flags |= CspProviderFlags.UseMachineKeyStore;

				return new RSACryptoServiceProvider(cspParameters);
			}
			catch (Exception ex)
			{
				Diagnostics.Verbose(ex);
				return key;
			}
		}

		/// <summary>
		/// Gets the private key from the X.509 certificate.
		/// </summary>
		/// <param name="x509Certificate">The X.509 certificate.</param>
		/// <returns>The private key.</returns>
		public static AsymmetricAlgorithm GetPrivateKey(X509Certificate2 x509Certificate)
		{
			AsymmetricAlgorithm asymmetricAlgorithm = null;

			asymmetricAlgorithm = x509Certificate.GetRSAPrivateKey();

			if (asymmetricAlgorithm != null)
			{
				return asymmetricAlgorithm;
			}

			asymmetricAlgorithm = x509Certificate.GetDSAPrivateKey();

			if (asymmetricAlgorithm != null)
				return asymmetricAlgorithm;

			return x509Certificate.GetECDsaPrivateKey();
		}

		/// <summary>
		/// Gets the public key from the X.509 certificate.
		/// </summary>
		/// <param name="x509Certificate">The X.509 certificate.</param>
		/// <returns>The public key.</returns>
		public static AsymmetricAlgorithm GetPublicKey(X509Certificate2 x509Certificate)
		{
			AsymmetricAlgorithm asymmetricAlgorithm = null;

			asymmetricAlgorithm = x509Certificate.GetRSAPublicKey();

			if (asymmetricAlgorithm != null)
				return asymmetricAlgorithm;

			asymmetricAlgorithm = x509Certificate.GetDSAPublicKey();

			if (asymmetricAlgorithm != null)
				return asymmetricAlgorithm;

			return x509Certificate.GetECDsaPublicKey();
		}
	}
}
