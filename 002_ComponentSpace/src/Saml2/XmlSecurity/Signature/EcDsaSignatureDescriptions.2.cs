using System;
using System.Security.Cryptography;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.XmlSecurity.Signature
{
	/// <summary>
	/// Extends support to EC DSA signatures.
	/// </summary>
	public static class EcDsaSignatureDescriptions
	{
		#region Static Methods

		/// <summary>
		/// Gets or set a value that indicates whether EC DSA support is enabled.
		/// </summary>
		public static bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		/// <summary>
		/// Adds support for additional EC DSA signature descriptions.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		public static void AddAlgorithms()
		{
			try
			{
				if (!enabled)
				{
					Diagnostics.Verbose("EC DSA SHA-2 signature support has been disabled.");
					return;
				}

				if ((CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256") != null) &&
					(CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha384") != null) &&
					(CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha512") != null) &&
					(CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmlenc#sha256") != null) &&
					(CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmldsig-more#sha384") != null) &&
					(CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmlenc#sha512") != null))
					return;

				Diagnostics.Verbose("Enabling support for EC DSA SHA-2 signatures.");

				CryptoConfig.AddAlgorithm(typeof(EcDsaSha256SignatureDescription), @"http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256");
				CryptoConfig.AddAlgorithm(typeof(EcDsaSha384SignatureDescription), @"http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha384");
				CryptoConfig.AddAlgorithm(typeof(EcDsaSha512SignatureDescription), @"http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha512");
				CryptoConfig.AddAlgorithm(typeof(SHA256CryptoServiceProvider), @"http://www.w3.org/2001/04/xmlenc#sha256");
				CryptoConfig.AddAlgorithm(typeof(SHA384CryptoServiceProvider), @"http://www.w3.org/2001/04/xmldsig-more#sha384");
				CryptoConfig.AddAlgorithm(typeof(SHA512CryptoServiceProvider), @"http://www.w3.org/2001/04/xmlenc#sha512");
			}
			catch (Exception exception)
			{
				Diagnostics.Verbose(exception);
			}
		}
		#endregion

		#region EcDsaSignatureFormatter

		/// <summary>
		/// EcDsaSignatureFormatter class.
		/// </summary>
		public class EcDsaSignatureFormatter : AsymmetricSignatureFormatter
		{
			#region Fields

			private ECDsa key;
			private string algorithmName;
			#endregion

			#region Methods

			/// <summary>
			/// Set the key.
			/// </summary>
			/// <param name="key">The key.</param>
			public override void SetKey(AsymmetricAlgorithm key)
			{
				if (!(key is ECDsa))
					throw new ArgumentException("The key type is " + key.GetType().Name + " rather than ECDsa.");

				this.key = (ECDsa)key;
			}

			/// <summary>
			/// Sets the digest algorithm.
			/// </summary>
			/// <param name="algorithmName">The digest algorithm name.</param>
			public override void SetHashAlgorithm(string algorithmName)
			{
				if (IsSupportedHashAlgorithm(algorithmName))
					this.algorithmName = algorithmName;
			}

			/// <summary>
			/// Create the signature.
			/// </summary>
			/// <param name="hash">The hash.</param>
			/// <returns>The signature.</returns>
			public override byte[] CreateSignature(byte[] hash)
			{
				return key.SignHash(hash);
			}
			#endregion
		}
		#endregion

		#region EcDsaSignatureDeformatter

		/// <summary>
		/// EcDsaSignatureDeformatter class.
		/// </summary>
		public class EcDsaSignatureDeformatter : AsymmetricSignatureDeformatter
		{
			#region Fields

			private ECDsa key;
			private string algorithmName;

			#endregion

			#region Methods

			/// <summary>
			/// Set the key.
			/// </summary>
			/// <param name="key">The key.</param>
			public override void SetKey(AsymmetricAlgorithm key)
			{
				if (!(key is ECDsa))
					throw new ArgumentException("The key type is " + key.GetType().Name + " rather than ECDsa.");

				this.key = (ECDsa)key;
			}

			/// <summary>
			/// Sets the digest algorithm.
			/// </summary>
			/// <param name="algorithmName">The digest algorithm name.</param>
			public override void SetHashAlgorithm(string algorithmName)
			{
				if (IsSupportedHashAlgorithm(algorithmName))
					this.algorithmName = algorithmName;
			}

			/// <summary>
			/// Verify the signature.
			/// </summary>
			/// <param name="hash">The hash.</param>
			/// <param name="signature">The signature.</param>
			/// <returns>Returns true to indicate a valid signature.</returns>
			public override bool VerifySignature(byte[] hash, byte[] signature)
			{
				return key.VerifyHash(hash, signature);
			}
			#endregion
		}
		#endregion

		#region EcDsaSha2SignatureDescription

		/// <summary>
		/// EcDsaSha2SignatureDescription class.
		/// </summary>
		public abstract class EcDsaSha2SignatureDescription : SignatureDescription
		{
			#region Constructors

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="digestAlgorithm">The digest algorithm.</param>
			public EcDsaSha2SignatureDescription(string digestAlgorithm)
			{
				KeyAlgorithm = typeof(ECDsa).AssemblyQualifiedName;
				DigestAlgorithm = digestAlgorithm;
				FormatterAlgorithm = typeof(EcDsaSignatureFormatter).FullName;
				DeformatterAlgorithm = typeof(EcDsaSignatureDeformatter).FullName;
			}
			#endregion

			#region Methods

			/// <summary>
			/// Create signature formatter.
			/// </summary>
			/// <param name="key">The key.</param>
			/// <returns>Returns the signature formatter.</returns>
			public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
			{
				EcDsaSignatureFormatter formatter = new EcDsaSignatureFormatter();

				formatter.SetKey(key);
				formatter.SetHashAlgorithm(DigestAlgorithm);
         
				return formatter;
			}

			/// <summary>
			/// Create signature deformatter.
			/// </summary>
			/// <param name="key">The key.</param>
			/// <returns>Returns the signature deformatter.</returns>
			public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
			{
				EcDsaSignatureDeformatter deformatter = new EcDsaSignatureDeformatter();

				deformatter.SetKey(key);
				deformatter.SetHashAlgorithm(DigestAlgorithm);
         
				return deformatter;
			}
			#endregion
		}
		#endregion

		#region EcDsaSha256SignatureDescription

		/// <summary>
		/// EcDsaSha256SignatureDescription class.
		/// </summary>
		public class EcDsaSha256SignatureDescription : EcDsaSha2SignatureDescription
		{
			#region Constructors

			/// <summary>
			/// Constructor.
			/// </summary>
			public EcDsaSha256SignatureDescription()
				: base(HashAlgorithmName.SHA256.Name)
			{
			}
			#endregion
		}
		#endregion

		#region EcDsaSha384SignatureDescription

		/// <summary>
		/// EcDsaSha384SignatureDescription class.
		/// </summary>
		public class EcDsaSha384SignatureDescription : EcDsaSha2SignatureDescription
		{
			#region Constructors

			/// <summary>
			/// Constructor.
			/// </summary>
			public EcDsaSha384SignatureDescription()
				: base(HashAlgorithmName.SHA384.Name)
			{
			}
			#endregion
		}
		#endregion

		#region EcDsaSha512SignatureDescription

		/// <summary>
		/// EcDsaSha512SignatureDescription class.
		/// </summary>
		public class EcDsaSha512SignatureDescription : EcDsaSha2SignatureDescription
		{
			#region Constructors

			/// <summary>
			/// Constructor.
			/// </summary>
			public EcDsaSha512SignatureDescription()
				: base(HashAlgorithmName.SHA512.Name)
			{
			}
			#endregion
		}
		#endregion

		#region Helper Methods

		private static bool IsSupportedHashAlgorithm(string algorithmName)
		{
			return ((algorithmName == HashAlgorithmName.SHA256.Name) ||
					(algorithmName == HashAlgorithmName.SHA384.Name) ||
					(algorithmName == HashAlgorithmName.SHA512.Name));
		}
		#endregion

		#region Fields

		private static bool enabled = true;
		#endregion
	}
}
