/*
 * Registers RSA PKCS#1 signature descriptions for SHA-256, SHA-384 and SHA-512, plus matching
 * digest providers, with CryptoConfig under their XML signature and encryption URIs so that
 * SignedXml can resolve them by URI. AddAlgorithms reads the static SHA2Enabled flag, so the flag
 * must be set before the call. It returns early when every URI already resolves, and it logs
 * failures instead of throwing. The three nested description classes differ only in hash name and
 * digest type.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace ComponentSpace.SAML2.Utility
{
	/// <summary>
	/// Extended support for computing SHA-2 (SHA-256, SHA-384 and SHA-512) signatures.
	/// </summary>
	public static class XMLSignatureDescriptions
	{
		/// <summary>
		/// Denotes if SHA-2 signatures are supported.
		///
		/// <para>
		/// This property should be set before calling the <see cref="AddAlgorithms"/> method.
		/// </para>
		/// </summary>
		public static bool SHA2Enabled
		{
			get { return sha2Enabled; }
			set { sha2Enabled = value; }
		}

		/// <summary>
		/// Add .NET crypto algorithms to support computing SHA-256, SHA-384 and SHA-512 signatures.
		///
		/// <para>
		/// Note: XML encryption uses SHA-256.
		/// </para>
		/// </summary>
		[SecuritySafeCritical]
		public static void AddAlgorithms()
		{
			// Any exception from CryptoConfig is logged and swallowed, so callers are not told
			// when registration fails. Lookups of the missing URIs may then still return null.
			try
			{
				// The flag is checked before any lookup, so when it is disabled nothing is
				// registered, even if the runtime lacks every algorithm.
				if (!sha2Enabled)
				{
					Diagnostics.Verbose("SHA-2 signature support has been disabled.");
					return;
				}

				// See if SHA-2 algorithms are already supported.
				if (    CryptoConfig.CreateFromName(SignedXml.XmlDsigRSASHA256Url) != null
					&&  CryptoConfig.CreateFromName(SignedXml.XmlDsigRSASHA384Url) != null
				    && 	CryptoConfig.CreateFromName(SignedXml.XmlDsigRSASHA512Url) != null
				    &&  CryptoConfig.CreateFromName(EncryptedXml.XmlEncSHA256Url) != null
				    &&  CryptoConfig.CreateFromName(SignedXml.XmlDsigSHA384Url) != null
				    &&  CryptoConfig.CreateFromName(SignedXml.XmlDsigSHA512Url) != null)
				{
					// Not needed on later versions of the .NET Framework.
					return;
				}

				// This point is reached when at least one of the six URIs does not resolve. All
				// six are then registered, including any that already resolved.
				Diagnostics.Verbose("Enabling support for SHA-256, SHA-384 and SHA-512 signatures.");

				// Add the SHA-2 algorithms.
				CryptoConfig.AddAlgorithm(typeof(RSAPKCS1SHA256SignatureDescription), SignedXml.XmlDsigRSASHA256Url);
                CryptoConfig.AddAlgorithm(typeof(RSAPKCS1SHA384SignatureDescription), SignedXml.XmlDsigRSASHA384Url);
                CryptoConfig.AddAlgorithm(typeof(RSAPKCS1SHA512SignatureDescription), SignedXml.XmlDsigRSASHA512Url);
                // The SHA-256 digest is keyed by the EncryptedXml URI, which is the same constant
                // the check above tests.
                CryptoConfig.AddAlgorithm(typeof(SHA256CryptoServiceProvider), EncryptedXml.XmlEncSHA256Url);
                CryptoConfig.AddAlgorithm(typeof(SHA384CryptoServiceProvider), SignedXml.XmlDsigSHA384Url);
                CryptoConfig.AddAlgorithm(typeof(SHA512CryptoServiceProvider), SignedXml.XmlDsigSHA512Url);
			}
			catch (Exception exception)
			{
				Diagnostics.Verbose(exception);
			}
		}

		/// <summary>
		/// Defaults to true, so calling AddAlgorithms without setting the property registers the
		/// algorithms.
		/// </summary>
		private static bool sha2Enabled = true;

        /// <summary>
        /// Maps the RSA SHA-256 signature URI to an RSA key, a SHA-256 digest and a PKCS#1 v1.5
        /// formatter and deformatter.
        /// </summary>
        public class RSAPKCS1SHA256SignatureDescription : SignatureDescription
        {
            public RSAPKCS1SHA256SignatureDescription()
            {
                // These are full type names, which CryptoConfig can instantiate. The base
                // SignatureDescription builds its digest from DigestAlgorithm, so that value must
                // agree with the hash name set on the formatter and deformatter below.
                this.KeyAlgorithm = typeof(RSACryptoServiceProvider).FullName;
                this.DigestAlgorithm = typeof(SHA256CryptoServiceProvider).FullName;
                this.FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).FullName;
                this.DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).FullName;
            }

            public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
            {
                // A null key is rejected here so the failure names the argument, rather than
                // surfacing later inside the deformatter.
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }

                var item = new RSAPKCS1SignatureDeformatter(key);
                // The hash name selects the algorithm identifier embedded in the PKCS#1 padding.
                // If it differed from the SHA-256 digest, signatures would not verify.
                item.SetHashAlgorithm("SHA256");
                return item;
            }

            public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }

                var item = new RSAPKCS1SignatureFormatter(key);
                // The formatter is given the same hash name as the deformatter, so signatures it
                // produces verify with this description.
                item.SetHashAlgorithm("SHA256");
                return item;
            }
        }

        /// <summary>
        /// Same pattern as the SHA-256 description, using a SHA-384 digest and hash name.
        /// </summary>
        public class RSAPKCS1SHA384SignatureDescription : SignatureDescription
        {
            public RSAPKCS1SHA384SignatureDescription()
            {
                this.KeyAlgorithm = typeof(RSACryptoServiceProvider).FullName;
                this.DigestAlgorithm = typeof(SHA384CryptoServiceProvider).FullName;
                this.FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).FullName;
                this.DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).FullName;
            }

            public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }

                var item = new RSAPKCS1SignatureDeformatter(key);
                // This name must stay "SHA384" to match the SHA-384 digest type set in the
                // constructor.
                item.SetHashAlgorithm("SHA384");
                return item;
            }

            public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }

                var item = new RSAPKCS1SignatureFormatter(key);
                item.SetHashAlgorithm("SHA384");
                return item;
            }
        }

        /// <summary>
        /// Same pattern again, using a SHA-512 digest and hash name for the RSA SHA-512 URI.
        /// </summary>
        public class RSAPKCS1SHA512SignatureDescription : SignatureDescription
        {
            public RSAPKCS1SHA512SignatureDescription()
            {
                this.KeyAlgorithm = typeof(RSACryptoServiceProvider).FullName;
                this.DigestAlgorithm = typeof(SHA512CryptoServiceProvider).FullName;
                this.FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).FullName;
                this.DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).FullName;
            }

            public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }

                var item = new RSAPKCS1SignatureDeformatter(key);
                // This name must stay "SHA512" to match the SHA-512 digest type set in the
                // constructor.
                item.SetHashAlgorithm("SHA512");
                return item;
            }

            public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }

                var item = new RSAPKCS1SignatureFormatter(key);
                // The formatter uses the same "SHA512" name as the deformatter, so signing and
                // verification stay consistent.
                item.SetHashAlgorithm("SHA512");
                return item;
            }
        }
    }
}
