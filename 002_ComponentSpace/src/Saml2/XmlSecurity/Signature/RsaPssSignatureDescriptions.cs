using System;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.XmlSecurity.Signature
{
  /// <summary>
  /// Some operating systems don't have the required RSA PSS signature descriptions so they're
  /// added if necessary.
  /// </summary>
  /// <remarks>
  /// Initializes an instance of the <see cref="RsaPssSignatureDescriptions"/> class.
  /// </remarks>
  /// <param name="loggerFactory">The logger factory.</param>
  public class RsaPssSignatureDescriptions(ILoggerFactory loggerFactory)
  {
    private readonly ILogger<RsaPssSignatureDescriptions> logger = loggerFactory.CreateLogger<RsaPssSignatureDescriptions>();

    /// <summary>
    /// Adds the non-supported RSA PSS XML signature descriptions.
    /// </summary>
    public void AddAlgorithms()
    {
      try
      {
        var signatureDescriptionAdded = false;

        if (System.Security.Cryptography.CryptoConfig.CreateFromName("http://www.w3.org/2007/05/xmldsig-more#sha1-rsa-MGF1") == null)
        {
          System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(RsaPssSha1SignatureDescription), "http://www.w3.org/2007/05/xmldsig-more#sha1-rsa-MGF1");
          signatureDescriptionAdded = true;
        }

        if (System.Security.Cryptography.CryptoConfig.CreateFromName("http://www.w3.org/2007/05/xmldsig-more#sha256-rsa-MGF1") == null)
        {
          System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(RsaPssSha256SignatureDescription), "http://www.w3.org/2007/05/xmldsig-more#sha256-rsa-MGF1");
          signatureDescriptionAdded = true;
        }

        if (System.Security.Cryptography.CryptoConfig.CreateFromName("http://www.w3.org/2007/05/xmldsig-more#sha384-rsa-MGF1") == null)
        {
          System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(RsaPssSha384SignatureDescription), "http://www.w3.org/2007/05/xmldsig-more#sha384-rsa-MGF1");
          signatureDescriptionAdded = true;
        }

        if (System.Security.Cryptography.CryptoConfig.CreateFromName("http://www.w3.org/2007/05/xmldsig-more#sha512-rsa-MGF1") == null)
        {
          System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(RsaPssSha512SignatureDescription), "http://www.w3.org/2007/05/xmldsig-more#sha512-rsa-MGF1");
          signatureDescriptionAdded = true;
        }

        if (signatureDescriptionAdded)
        {
          logger.LogDebug("Support for RSA PSS XML signature algorithms has been added.");
        }
      }
      catch (Exception exception)
      {
        logger.LogDebug(exception, "Failed to add RSA PSS XML signature support.");
      }
    }

    /// <summary>
    /// RSA PSS signature formatter.
    /// </summary>
    public class RsaPssSignatureFormatter : System.Security.Cryptography.AsymmetricSignatureFormatter
    {
      private RSA key;
      private string algorithmName;

      /// <summary>
      /// Sets the key to use for the signature formatter.
      /// </summary>
      /// <param name="key">The key.</param>
      public override void SetKey(System.Security.Cryptography.AsymmetricAlgorithm key)
      {
        if (key is not RSA)
        {
          throw new ArgumentException("The key type is " + key.GetType().Name + " rather than RSA.");
        }

        this.key = (RSA)key;
      }

      /// <summary>
      /// Sets the hash algorithm to use for the signature formatter.
      /// </summary>
      /// <param name="algorithmName">The algorithm name.</param>
      public override void SetHashAlgorithm(string algorithmName)
      {
        this.algorithmName = algorithmName;
      }

      /// <summary>
      /// Creates the signature.
      /// </summary>
      /// <param name="hash">The hash to sign.</param>
      /// <returns></returns>
      public override byte[] CreateSignature(byte[] hash)
      {
        return key.SignHash(hash, new System.Security.Cryptography.HashAlgorithmName(algorithmName), RSASignaturePadding.Pss);
      }
    }

    /// <summary>
    /// RSA PSS signature deformatter.
    /// </summary>
    public class RsaPssSignatureDeformatter : System.Security.Cryptography.AsymmetricSignatureDeformatter
    {
      private RSA key;
      private string algorithmName;

      /// <summary>
      /// Sets the key to use for the signature deformatter.
      /// </summary>
      /// <param name="key">The key.</param>
      public override void SetKey(System.Security.Cryptography.AsymmetricAlgorithm key)
      {
        if (key is not RSA)
        {
          throw new ArgumentException("The key type is " + key.GetType().Name + " rather than RSA.");
        }

        this.key = (RSA)key;
      }

      /// <summary>
      /// Sets the hash algorithm to use for the signature deformatter.
      /// </summary>
      /// <param name="algorithmName">The algorithm name.</param>
      public override void SetHashAlgorithm(string algorithmName)
      {
        this.algorithmName = algorithmName;
      }

      /// <summary>
      /// Verifies the signature.
      /// </summary>
      /// <param name="hash">The hash signed.</param>
      /// <param name="signature">The signature.</param>
      public override bool VerifySignature(byte[] hash, byte[] signature)
      {
        return key.VerifyHash(hash, signature, new System.Security.Cryptography.HashAlgorithmName(algorithmName), RSASignaturePadding.Pss);
      }
    }

    /// <summary>
    /// RSA PSS XML signature description.
    /// </summary>
    public abstract class RsaPssShaSignatureDescription : System.Security.Cryptography.SignatureDescription
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="RsaPssShaSignatureDescription"/> class.
      /// </summary>
      /// <param name="digestAlgorithm">The digest algorithm.</param>
      public RsaPssShaSignatureDescription(string digestAlgorithm)
      {
        KeyAlgorithm = typeof(RSA).AssemblyQualifiedName;
        DigestAlgorithm = digestAlgorithm;
        FormatterAlgorithm = typeof(RsaPssSignatureFormatter).FullName;
        DeformatterAlgorithm = typeof(RsaPssSignatureDeformatter).FullName;
      }

      /// <summary>
      /// Creates an RSA PSS signature formatter
      /// </summary>
      /// <param name="key">The key to use for the signature formatter.</param>
      /// <returns></returns>
      public override System.Security.Cryptography.AsymmetricSignatureFormatter CreateFormatter(System.Security.Cryptography.AsymmetricAlgorithm key)
      {
        var asymmetricSignatureFormatter = new RsaPssSignatureFormatter();
        asymmetricSignatureFormatter.SetKey(key);
        asymmetricSignatureFormatter.SetHashAlgorithm(DigestAlgorithm);

        return asymmetricSignatureFormatter;
      }

      /// <summary>
      /// Creates a RSA PSS signature deformatter.
      /// </summary>
      /// <param name="key">The key to use for the RSA PSS signature deformatter.</param>
      /// <returns></returns>
      public override System.Security.Cryptography.AsymmetricSignatureDeformatter CreateDeformatter(System.Security.Cryptography.AsymmetricAlgorithm key)
      {
        var asymmetricSignatureDeformatter = new RsaPssSignatureDeformatter();
        asymmetricSignatureDeformatter.SetKey(key);
        asymmetricSignatureDeformatter.SetHashAlgorithm(DigestAlgorithm);

        return asymmetricSignatureDeformatter;
      }
    }

    /// <summary>
    /// RSA PSS SHA1 signature description.
    /// </summary>
    public class RsaPssSha1SignatureDescription : RsaPssShaSignatureDescription
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="RsaPssSha1SignatureDescription"/> class.
      /// </summary>
      public RsaPssSha1SignatureDescription() : base(System.Security.Cryptography.HashAlgorithmName.SHA1.Name) { }
    }

    /// <summary>
    /// RSA PSS SHA256 signature description.
    /// </summary>
    public class RsaPssSha256SignatureDescription : RsaPssShaSignatureDescription
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="RsaPssSha256SignatureDescription"/> class.
      /// </summary>
      public RsaPssSha256SignatureDescription() : base(System.Security.Cryptography.HashAlgorithmName.SHA256.Name) { }
    }

    /// <summary>
    /// RSA PSS SHA384 signature description.
    /// </summary>
    public class RsaPssSha384SignatureDescription : RsaPssShaSignatureDescription
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="RsaPssSha384SignatureDescription"/> class.
      /// </summary>
      public RsaPssSha384SignatureDescription() : base(System.Security.Cryptography.HashAlgorithmName.SHA384.Name) { }
    }

    /// <summary>
    /// RSA PSS SHA512 signature description.
    /// </summary>
    public class RsaPssSha512SignatureDescription : RsaPssShaSignatureDescription
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="RsaPssSha512SignatureDescription"/> class.
      /// </summary>
      public RsaPssSha512SignatureDescription() : base(System.Security.Cryptography.HashAlgorithmName.SHA512.Name) { }
    }
  }
}
