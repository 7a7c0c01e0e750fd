using System;
using System.Security.Cryptography;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.XmlSecurity.Signature
{
	/// <summary>
	/// Extends support to RSA PSS signatures.
	/// </summary>
	public static class RsaPssSignatureDescriptions
	{
		#region Static  Methods

		/// <summary>
		/// Gets or set a value that indicates whether RSA PSS support is enabled.
		/// </summary>
		public static bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		/// <summary>
		/// Adds support for additional RSA PSS signature descriptions.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		public static void AddAlgorithms()
		{
			try
			{
				if (!enabled)
				{
					Diagnostics.Verbose("RSA PSS signature support has been disabled.");
					return;
				}

				if ((CryptoConfig.CreateFromName("http://www.w3.org/2007/05/xmldsig-more#sha256-rsa-MGF1") != null) &&
					(CryptoConfig.CreateFromName("http://www.w3.org/2007/05/xmldsig-more#sha384-rsa-MGF1") != null) &&
					(CryptoConfig.CreateFromName("http://www.w3.org/2007/05/xmldsig-more#sha512-rsa-MGF1") != null) &&
					(CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmlenc#sha256") != null) &&
					(CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmldsig-more#sha384") != null) &&
					(CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmlenc#sha512") != null))
					return;

				Diagnostics.Verbose("Enabling support for RSA PSS signatures.");

				CryptoConfig.AddAlgorithm(typeof(RsaPssSha256SignatureDescription), @"http://www.w3.org/2007/05/xmldsig-more#sha256-rsa-MGF1");
				CryptoConfig.AddAlgorithm(typeof(RsaPssSha384SignatureDescription), @"http://www.w3.org/2007/05/xmldsig-more#sha384-rsa-MGF1");
				CryptoConfig.AddAlgorithm(typeof(RsaPssSha512SignatureDescription), @"http://www.w3.org/2007/05/xmldsig-more#sha512-rsa-MGF1");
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

		#region RsaPssSignatureFormatter

		/// <summary>
		/// RsaPssSignatureFormatter class.
		/// </summary>
		public class RsaPssSignatureFormatter : AsymmetricSignatureFormatter
		{
			#region Fields

			private RSA key;
			private string algorithmName;
			#endregion

			#region Constructors

			#endregion

			#region Methods

			/// <summary>
			/// Set the key.
			/// </summary>
			/// <param name="key">The key.</param>
			public override void SetKey(AsymmetricAlgorithm key)
			{
				if (!(key is RSA))
					throw new ArgumentException("The key type is " + key.GetType().Name + " rather than RSA.");

				this.key = (RSA)key;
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
			/// <returns>Returns the signature.</returns>
			public override byte[] CreateSignature(byte[] hash)
			{
				return key.SignHash(hash, new HashAlgorithmName(algorithmName), RSASignaturePadding.Pss);
			}
			#endregion
		}
		#endregion

		#region RsaPssSignatureDeformatter

		/// <summary>
		/// RsaPssSignatureDeformatter class.
		/// </summary>
		public class RsaPssSignatureDeformatter : AsymmetricSignatureDeformatter
		{
			#region Fields

			private RSA key;
			private string algorithmName;

			#endregion

			#region Constructors

			#endregion

			#region Methods

			/// <summary>
			/// Set the key.
			/// </summary>
			/// <param name="key">The key.</param>
			public override void SetKey(AsymmetricAlgorithm key)
			{
				if (!(key is RSA))
					throw new ArgumentException("The key type is " + key.GetType().Name + " rather than RSA.");

				this.key = (RSA)key;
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
				return key.VerifyHash(hash, signature, new HashAlgorithmName(algorithmName), RSASignaturePadding.Pss);
			}
			#endregion
		}
		#endregion

		#region RsaPssSignatureDescription

		/// <summary>
		/// RsaPssSignatureDescription class.
		/// </summary>
		public abstract class RsaPssSignatureDescription : SignatureDescription
		{
			#region Constructors

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="digestAlgorithm">The digest algorithm.</param>
			public RsaPssSignatureDescription(string digestAlgorithm)
			{
				KeyAlgorithm = typeof(RSACryptoServiceProvider).FullName;
				DigestAlgorithm = digestAlgorithm;
				FormatterAlgorithm = typeof(RsaPssSignatureFormatter).FullName;
				DeformatterAlgorithm = typeof(RsaPssSignatureDeformatter).FullName;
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
				RsaPssSignatureFormatter formatter = new RsaPssSignatureFormatter();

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
				RsaPssSignatureDeformatter deformatter = new RsaPssSignatureDeformatter();

				deformatter.SetKey(key);
				deformatter.SetHashAlgorithm(DigestAlgorithm);

				return deformatter;
			}
			#endregion
		}
		#endregion

		#region RsaPssSha256SignatureDescription

		/// <summary>
		/// RsaPssSha256SignatureDescription class.
		/// </summary>
		public class RsaPssSha256SignatureDescription : RsaPssSignatureDescription
		{
			#region Fields

			#endregion
			#region Constructors

			/// <summary>
			/// Constructor.
			/// </summary>
			public RsaPssSha256SignatureDescription()
				: base(HashAlgorithmName.SHA256.Name)
			{
			}
			#endregion
		}
		#endregion

		#region RsaPssSha384SignatureDescription

		/// <summary>
		/// RsaPssSha384SignatureDescription class.
		/// </summary>
		public class RsaPssSha384SignatureDescription : RsaPssSignatureDescription
		{
			#region Fields

			#endregion
			#region Constructors

			/// <summary>
			/// Constructor.
			/// </summary>
			public RsaPssSha384SignatureDescription()
				: base(HashAlgorithmName.SHA384.Name)
			{
			}
			#endregion
		}
		#endregion

		#region RsaPssSha512SignatureDescription

		/// <summary>
		/// RsaPssSha512SignatureDescription class.
		/// </summary>
		public class RsaPssSha512SignatureDescription : RsaPssSignatureDescription
		{
			#region Fields

			#endregion
			#region Constructors

			/// <summary>
			/// Constructor.
			/// </summary>
			public RsaPssSha512SignatureDescription()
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
