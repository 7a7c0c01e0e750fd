using System;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.XmlSecurity.Signature
{
  /// <summary>
  /// Some operating systems don't have the required EC DSA signature descriptions so they're
  /// added if necessary.
  /// </summary>
  /// <remarks>
  /// Initializes an instance of the <see cref="EcDsaSignatureDescriptions"/> class.
  /// </remarks>
  /// <param name="loggerFactory">The logger factory.</param>
  public class EcDsaSignatureDescriptions(ILoggerFactory loggerFactory)
  {
    private readonly ILogger<EcDsaSignatureDescriptions> logger = loggerFactory.CreateLogger<EcDsaSignatureDescriptions>();

    /// <summary>
    /// Adds the non-supported EC DSA XML signature descriptions.
    /// </summary>
    public void AddAlgorithms()
    {
      try
      {
        var signatureDescriptionAdded = false;

        if (System.Security.Cryptography.CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha1") == null)
        {
          System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(EcDsaSha1SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha1");
          signatureDescriptionAdded = true;
        }

        if (System.Security.Cryptography.CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256") == null)
        {
          System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(EcDsaSha256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256");
          signatureDescriptionAdded = true;
        }

        if (System.Security.Cryptography.CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha384") == null)
        {
          System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(EcDsaSha384SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha384");
          signatureDescriptionAdded = true;
        }

        if (System.Security.Cryptography.CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha512") == null)
        {
          System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(EcDsaSha512SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha512");
          signatureDescriptionAdded = true;
        }

        if (signatureDescriptionAdded)
        {
          logger.LogDebug("Support for EC DSA XML signature algorithms has been added.");
        }
      }
      catch (Exception exception)
      {
        logger.LogDebug(exception, "Failed to add EC DSA XML signature support.");
      }
    }

    /// <summary>
    /// EC DSA signature formatter.
    /// </summary>
    public class EcDsaSignatureFormatter : System.Security.Cryptography.AsymmetricSignatureFormatter
    {
      private System.Security.Cryptography.ECDsa key;

      /// <summary>
      /// Sets the key to use for the signature formatter.
      /// </summary>
      /// <param name="key">The key.</param>
      public override void SetKey(System.Security.Cryptography.AsymmetricAlgorithm key)
      {
        if (key is not System.Security.Cryptography.ECDsa)
        {
          throw new ArgumentException("The key type is " + key.GetType().Name + " rather than ECDsa.");
        }

        this.key = (System.Security.Cryptography.ECDsa)key;
      }

      /// <summary>
      /// Sets the hash algorithm to use for the signature formatter.
      /// </summary>
      /// <param name="algorithmName">The algorithm name.</param>
      public override void SetHashAlgorithm(string algorithmName)
      {
        // Do nothing as we can't control the hash algorithm.
      }

      /// <summary>
      /// Creates the signature.
      /// </summary>
      /// <param name="hash">The hash to sign.</param>
      /// <returns></returns>
      public override byte[] CreateSignature(byte[] hash)
      {
        return key.SignHash(hash);
      }
    }

    /// <summary>
    /// EC DSA signature deformatter.
    /// </summary>
    public class EcDsaSignatureDeformatter : System.Security.Cryptography.AsymmetricSignatureDeformatter
    {
      private System.Security.Cryptography.ECDsa key;

      /// <summary>
      /// Sets the key to use for the signature deformatter.
      /// </summary>
      /// <param name="key">The key.</param>
      public override void SetKey(System.Security.Cryptography.AsymmetricAlgorithm key)
      {
        if (key is not System.Security.Cryptography.ECDsa)
        {
          throw new ArgumentException("The key type is " + key.GetType().Name + " rather than ECDsa.");
        }

        this.key = (System.Security.Cryptography.ECDsa)key;
      }

      /// <summary>
      /// Sets the hash algorithm to use for the signature deformatter.
      /// </summary>
      /// <param name="algorithmName">The algorithm name.</param>
      public override void SetHashAlgorithm(string algorithmName)
      {
        // Do nothing as we can't control the hash algorithm.
      }

      /// <summary>
      /// Verifies the signature.
      /// </summary>
      /// <param name="hash">The hash signed.</param>
      /// <param name="signature">The signature.</param>
      public override bool VerifySignature(byte[] hash, byte[] signature)
      {
        return key.VerifyHash(hash, signature);
      }
    }

    /// <summary>
    /// EC DSA XML signature description.
    /// </summary>
    public abstract class EcDsaShaSignatureDescription : System.Security.Cryptography.SignatureDescription
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="EcDsaShaSignatureDescription"/> class.
      /// </summary>
      /// <param name="digestAlgorithm">The digest algorithm.</param>
      public EcDsaShaSignatureDescription(string digestAlgorithm)
      {
        KeyAlgorithm = typeof(System.Security.Cryptography.ECDsa).AssemblyQualifiedName;
        DigestAlgorithm = digestAlgorithm;
        FormatterAlgorithm = typeof(EcDsaSignatureFormatter).FullName;
        DeformatterAlgorithm = typeof(EcDsaSignatureDeformatter).FullName;
      }

      /// <summary>
      /// Creates an EC DSA signature formatter
      /// </summary>
      /// <param name="key">The key to use for the signature formatter.</param>
      /// <returns></returns>
      public override System.Security.Cryptography.AsymmetricSignatureFormatter CreateFormatter(System.Security.Cryptography.AsymmetricAlgorithm key)
      {
        var asymmetricSignatureFormatter = new EcDsaSignatureFormatter();
        asymmetricSignatureFormatter.SetKey(key);
        asymmetricSignatureFormatter.SetHashAlgorithm(DigestAlgorithm);

        return asymmetricSignatureFormatter;
      }

      /// <summary>
      /// Creates a EC DSA signature deformatter.
      /// </summary>
      /// <param name="key">The key to use for the EC DSA signature deformatter.</param>
      /// <returns></returns>
      public override System.Security.Cryptography.AsymmetricSignatureDeformatter CreateDeformatter(System.Security.Cryptography.AsymmetricAlgorithm key)
      {
        var asymmetricSignatureDeformatter = new EcDsaSignatureDeformatter();
        asymmetricSignatureDeformatter.SetKey(key);
        asymmetricSignatureDeformatter.SetHashAlgorithm(DigestAlgorithm);

        return asymmetricSignatureDeformatter;
      }
    }

    /// <summary>
    /// EC DSA SHA1 signature description.
    /// </summary>
    public class EcDsaSha1SignatureDescription : EcDsaShaSignatureDescription
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="EcDsaSha1SignatureDescription"/> class.
      /// </summary>
      public EcDsaSha1SignatureDescription() : base(System.Security.Cryptography.HashAlgorithmName.SHA1.Name) { }
    }

    /// <summary>
    /// EC DSA SHA256 signature description.
    /// </summary>
    public class EcDsaSha256SignatureDescription : EcDsaShaSignatureDescription
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="EcDsaSha256SignatureDescription"/> class.
      /// </summary>
      public EcDsaSha256SignatureDescription() : base(System.Security.Cryptography.HashAlgorithmName.SHA256.Name) { }
    }

    /// <summary>
    /// EC DSA SHA384 signature description.
    /// </summary>
    public class EcDsaSha384SignatureDescription : EcDsaShaSignatureDescription
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="EcDsaSha384SignatureDescription"/> class.
      /// </summary>
      public EcDsaSha384SignatureDescription() : base(System.Security.Cryptography.HashAlgorithmName.SHA384.Name) { }
    }

    /// <summary>
    /// EC DSA SHA512 signature description.
    /// </summary>
    public class EcDsaSha512SignatureDescription : EcDsaShaSignatureDescription
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="EcDsaSha512SignatureDescription"/> class.
      /// </summary>
      public EcDsaSha512SignatureDescription() : base(System.Security.Cryptography.HashAlgorithmName.SHA512.Name) { }
    }
  }
}
