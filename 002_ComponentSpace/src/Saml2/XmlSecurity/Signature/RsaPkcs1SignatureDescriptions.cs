/*
 * Registers RSA PKCS#1 signature methods for SHA-256, SHA-384 and SHA-512, plus the matching
 * digest URIs, in CryptoConfig so that those URIs resolve to objects. AddAlgorithms reads the
 * static enabled flag and does nothing when every name already resolves. Otherwise it maps each
 * URI to a type. Each concrete description only fixes a digest name, and the shared base builds
 * the framework PKCS#1 formatter or deformatter for a key with that digest. Enabled has to be set
 * before AddAlgorithms runs, because the flag is read only there.
 */
using System;
using System.Security.Cryptography;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.XmlSecurity.Signature
{
	/// <summary>
	/// Extends support to RSA PKCS1 signatures.
	/// </summary>
	public static class RsaPkcs1SignatureDescriptions
	{
		#region Static Methods

		/// <summary>
		/// Gets or set a value that indicates whether RSA PKCS1 support is enabled.
		/// </summary>
		public static bool Enabled
		{
			get { return enabled; }
			// Setting this to false after AddAlgorithms has registered the names does not remove
			// them; it only turns later calls into no-ops.
			set { enabled = value; }
		}

		/// <summary>
		/// Adds support for additional RSA PKCS1 signature descriptions.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		public static void AddAlgorithms()
		{
			// Any failure is logged at verbose level and swallowed, so a registration error leaves
			// these URIs unresolved instead of reaching the caller.
			try
			{
				if (!enabled)
				{
					Diagnostics.Verbose("RSA PKCS1 SHA-2 signature support has been disabled.");
					return;
				}

				// CreateFromName returns null for an unknown name. The early return needs all six
				// names to resolve, so if even one is missing, for example rsa-sha512, all six are
				// registered again.
				if ((CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmldsig-more#rsa-sha256") != null) &&
					(CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmldsig-more#rsa-sha384") != null) &&
					(CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmldsig-more#rsa-sha512") != null) &&
					(CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmlenc#sha256") != null) &&
					(CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmldsig-more#sha384") != null) &&
					(CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmlenc#sha512") != null))
					return;

				Diagnostics.Verbose("Enabling support for RSA PKCS1 SHA-2 signatures.");

				// Once registered, a lookup of this URI through CryptoConfig creates a new
				// RsaPkcs1Sha256SignatureDescription.
				CryptoConfig.AddAlgorithm(typeof(RsaPkcs1Sha256SignatureDescription), @"http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
				CryptoConfig.AddAlgorithm(typeof(RsaPkcs1Sha384SignatureDescription), @"http://www.w3.org/2001/04/xmldsig-more#rsa-sha384");
				CryptoConfig.AddAlgorithm(typeof(RsaPkcs1Sha512SignatureDescription), @"http://www.w3.org/2001/04/xmldsig-more#rsa-sha512");
				// The digest URIs are mapped too, so that these names also resolve to SHA-2 hash
				// implementations.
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

		#region RsaPkcs1SignatureDescription

		/// <summary>
		/// RsaPkcs1SignatureDescription class.
		/// </summary>
		public abstract class RsaPkcs1SignatureDescription : SignatureDescription
		{
			#region Constructors

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="digestAlgorithm">The digest algorithm.</param>
			public RsaPkcs1SignatureDescription(string digestAlgorithm)
			{
				// CreateFormatter and CreateDeformatter below do not check the key against this
				// name; they pass whatever key they are given to the framework classes.
				KeyAlgorithm = typeof(RSACryptoServiceProvider).FullName;
				// This is a short name such as "SHA256", which the subclasses supply and the
				// formatter and deformatter receive.
				DigestAlgorithm = digestAlgorithm;
				FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).FullName;
				DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).FullName;
			}
			#endregion

			#region Methods

			/// <summary>
			/// Create signature deformatter.
			/// </summary>
			/// <param name="key">The key.</param>
			/// <returns>Returns the signature deformatter.</returns>
			public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
			{
				// A new deformatter is made on each call, so no key or digest setting is shared
				// between callers.
				RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter();

				deformatter.SetKey(key);
				// The digest name tells the deformatter which hash, for example SHA384 for
				// RsaPkcs1Sha384SignatureDescription, the signature is checked against.
				deformatter.SetHashAlgorithm(DigestAlgorithm);
         
				return deformatter;
			}

			/// <summary>
			/// Create signature formatter.
			/// </summary>
			/// <param name="key">The key.</param>
			/// <returns>Returns the signature formatter.</returns>
			public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
			{
				// As with the deformatter, each call gets its own formatter, bound to the given
				// key and this description's digest.
				RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter();

				formatter.SetKey(key);
				formatter.SetHashAlgorithm(DigestAlgorithm);
         
				return formatter;
			}
			#endregion
		}
		#endregion

		#region RsaPkcs1Sha256SignatureDescription

		/// <summary>
		/// RsaPkcs1Sha256SignatureDescription class.
		/// </summary>
		public class RsaPkcs1Sha256SignatureDescription : RsaPkcs1SignatureDescription
		{
			#region Constructors

			/// <summary>
			/// Constructor.
			/// </summary>
			public RsaPkcs1Sha256SignatureDescription()
				: base("SHA256")
			{
			}
			#endregion
		}
		#endregion

		#region RsaPkcs1Sha384SignatureDescription

		/// <summary>
		/// RsaPkcs1Sha384SignatureDescription class.
		/// </summary>
		public class RsaPkcs1Sha384SignatureDescription : RsaPkcs1SignatureDescription
		{
			#region Constructors

			/// <summary>
			/// Constructor.
			/// </summary>
			public RsaPkcs1Sha384SignatureDescription()
				: base("SHA384")
			{
			}
			#endregion
		}
		#endregion

		#region RsaPkcs1Sha512SignatureDescription

		/// <summary>
		/// RsaPkcs1Sha512SignatureDescription class.
		/// </summary>
		public class RsaPkcs1Sha512SignatureDescription : RsaPkcs1SignatureDescription
		{
			#region Constructors

			/// <summary>
			/// Constructor.
			/// </summary>
			public RsaPkcs1Sha512SignatureDescription()
				: base("SHA512")
			{
			}
			#endregion
		}
		#endregion

		#region Fields

		/// <summary>
		/// This defaults to true, so AddAlgorithms registers the names unless Enabled is set to
		/// false first.
		/// </summary>
		private static bool enabled = true;
		#endregion

		#region Helper Methods
		#endregion
	}
}
