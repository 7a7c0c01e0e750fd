using System.Collections.Generic;

using ComponentSpace.SAML2.Assertions;

namespace ComponentSpace.SAML2
{
  /// <summary>
  /// SSO options.
  /// </summary>
  public class SSOOptions
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SSOOptions"/> class.
    /// </summary>
    public SSOOptions()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SSOOptions"/> class.
    /// </summary>
    /// <param name="requestedUserName">Name of the user to request.</param>
    /// <param name="forceAuthn">Whether authentication is required even if already authenticated.</param>
    /// <param name="isPassive">Whether authentication is required to be passive.</param>
    /// <param name="allowCreate">Whether user creation is allowed.</param>
    /// <param name="providerName">Name of the provider.</param>
    /// <param name="spNameQualifier">The service provider name qualifier.</param>
    /// <param name="requestedAuthnContext">The requested authentication context.</param>
    public SSOOptions(string requestedUserName, bool forceAuthn, bool isPassive, bool allowCreate, string providerName, string spNameQualifier, string requestedAuthnContext)
    {
      this.requestedUserName = requestedUserName;
      this.forceAuthn = forceAuthn;
      this.isPassive = isPassive;
      this.allowCreate = allowCreate;
      this.providerName = providerName;
      this.spNameQualifier = spNameQualifier;

      if (!string.IsNullOrEmpty(requestedAuthnContext))
      {
        requestedAuthnContexts.Add(requestedAuthnContext);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SSOOptions"/> class.
    /// </summary>
    /// <param name="requestedUserName">Name of the user to request.</param>
    /// <param name="forceAuthn">Whether authentication is required even if already authenticated.</param>
    /// <param name="isPassive">Whether authentication is required to be passive.</param>
    /// <param name="allowCreate">Whether user creation is allowed.</param>
    /// <param name="providerName">Name of the provider.</param>
    /// <param name="spNameQualifier">The sp name qualifier.</param>
    /// <param name="requestedAuthnContexts">The requested authentication contexts.</param>
    public SSOOptions(string requestedUserName, bool forceAuthn, bool isPassive, bool allowCreate, string providerName, string spNameQualifier, IList<string> requestedAuthnContexts)
    {
      this.requestedUserName = requestedUserName;
      this.forceAuthn = forceAuthn;
      this.isPassive = isPassive;
      this.allowCreate = allowCreate;
      this.providerName = providerName;
      this.spNameQualifier = spNameQualifier;
      this.requestedAuthnContexts = requestedAuthnContexts;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SSOOptions"/> class.
    /// </summary>
    /// <param name="requestedUserName">Name of the user to request.</param>
    /// <param name="forceAuthn">Whether authentication is required even if already authenticated.</param>
    /// <param name="isPassive">Whether authentication is required to be passive.</param>
    /// <param name="allowCreate">Whether user creation is allowed.</param>
    /// <param name="providerName">Name of the provider.</param>
    /// <param name="spNameQualifier">The sp name qualifier.</param>
    /// <param name="requestedAuthnContexts">The requested authentication contexts.</param>
    /// <param name="requestedAuthnContextComparison">The requested authentication context comparison.</param>
    public SSOOptions(string requestedUserName, bool forceAuthn, bool isPassive, bool allowCreate, string providerName, string spNameQualifier, IList<string> requestedAuthnContexts, string requestedAuthnContextComparison)
    {
      this.requestedUserName = requestedUserName;
      this.forceAuthn = forceAuthn;
      this.isPassive = isPassive;
      this.allowCreate = allowCreate;
      this.providerName = providerName;
      this.spNameQualifier = spNameQualifier;
      this.requestedAuthnContexts = requestedAuthnContexts;
      this.requestedAuthnContextComparison = requestedAuthnContextComparison;
    }

    /// <summary>
    /// Gets or sets the subject.
    /// </summary>
    /// <value>
    /// The subject.
    /// </value>
    public Subject Subject
    {
      get
      {
        return subject;
      }

      set
      {
        subject = value;
      }
    }

    /// <summary>
    /// Gets or sets the conditions.
    /// </summary>
    /// <value>
    /// The conditions.
    /// </value>
    public Conditions Conditions
    {
      get
      {
        return conditions;
      }

      set
      {
        conditions = value;
      }
    }

    /// <summary>
    /// Gets or sets the name of the user to request.
    /// </summary>
    /// <value>
    /// The name of the user to request.
    /// </value>
    public string RequestedUserName
    {
      get
      {
        return requestedUserName;
      }

      set
      {
        requestedUserName = value;
      }
    }

    /// <summary>
    /// Gets or sets whether authentication is required even if already authenticated.
    /// </summary>
    /// <value>
    /// Whether authentication is required even if already authenticated.
    /// </value>
    public bool ForceAuthn
    {
      get
      {
        return forceAuthn;
      }

      set
      {
        forceAuthn = value;
      }
    }

    /// <summary>
    /// Gets or sets whether authentication is required to be passive.
    /// </summary>
    /// <value>
    /// Whether authentication is required to be passive.
    /// </value>
    public bool IsPassive
    {
      get
      {
        return isPassive;
      }

      set
      {
        isPassive = value;
      }
    }
    
    /// <summary>
    /// Gets or sets whether user creation is allowed.
    /// </summary>
    /// <value>
    /// <c>true</c> if user creation is allowed; otherwise, <c>false</c>.
    /// </value>
    public bool AllowCreate
    {
      get
      {
        return allowCreate;
      }

      set
      {
        allowCreate = value;
      }
    }

    /// <summary>
    /// Gets or sets the name of the provider.
    /// </summary>
    /// <value>
    /// The name of the provider.
    /// </value>
    public string ProviderName
    {
      get
      {
        return providerName;
      }

      set
      {
        providerName = value;
      }
    }
    
    /// <summary>
    /// Gets or sets the service provider name qualifier.
    /// </summary>
    /// <value>
    /// The service provider name qualifier.
    /// </value>
    public string SPNameQualifier
    {
      get
      {
        return spNameQualifier;
      }

      set
      {
        spNameQualifier = value;
      }
    }

    /// <summary>
    /// Gets or sets the requested authentication contexts.
    /// </summary>
    /// <value>
    /// The requested authentication contexts.
    /// </value>
    public IList<string> RequestedAuthnContexts
    {
      get
      {
        return requestedAuthnContexts;
      }

      set
      {
        requestedAuthnContexts = value;
      }
    }

    /// <summary>
    /// Gets or sets the requested authentication context comparison.
    /// </summary>
    /// <value>
    /// The requested authentication context comparison.
    /// </value>
    public string RequestedAuthnContextComparison
    {
      get
      {
        return requestedAuthnContextComparison;
      }

      set
      {
        requestedAuthnContextComparison = value;
      }
    }

    /// <summary>
    /// Gets or sets the trusted identity providers, which act as scoping IdPs.
    /// </summary>
    /// <value>
    /// The trusted identity providers.
    /// </value>
    public IList<TrustedIdentityProvider> TrustedIdentityProviders
    {
      get
      {
        return trustedIdentityProviders;
      }

      set
      {
        trustedIdentityProviders = value;
      }
    }

    /// <summary>
    /// Gets or sets the assertion consumer service index.
    /// </summary>
    /// <value>
    /// The assertion consumer service index.
    /// </value>
    public int AssertionConsumerServiceIndex
    {
      get
      {
        return assertionConsumerServiceIndex;
      }

      set
      {
        assertionConsumerServiceIndex = value;
      }
    }

    /// <summary>
    /// Gets or sets the destination.
    /// </summary>
    /// <value>
    /// The destination.
    /// </value>
    public string Destination
    {
      get
      {
        return destination;
      }

      set
      {
        destination = value;
      }
    }

    /// <summary>
    /// Trusted identity provider.
    /// </summary>
    public class TrustedIdentityProvider
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="TrustedIdentityProvider"/> class.
      /// </summary>
      public TrustedIdentityProvider()
      {
      }

      /// <summary>
      /// Gets or sets the provider ID.
      /// </summary>
      /// <value>
      /// The identity provider ID.
      /// </value>
      public string ProviderID
      {
        get
        {
          return providerID;
        }

        set
        {
          providerID = value;
        }
      }

      /// <summary>
      /// Gets or sets the name.
      /// </summary>
      /// <value>
      /// The name.
      /// </value>
      public string Name
      {
        get
        {
          return name;
        }

        set
        {
          name = value;
        }
      }

      private string providerID;
      private string name;
    }

    private Subject subject;
    private Conditions conditions;
    private string requestedUserName;
    private bool forceAuthn;
    private bool isPassive;
    private bool allowCreate = true;
    private string providerName;
    private string spNameQualifier;
    private IList<string> requestedAuthnContexts = new List<string>();
    private string requestedAuthnContextComparison;
    private IList<TrustedIdentityProvider> trustedIdentityProviders = new List<TrustedIdentityProvider>();
    private int assertionConsumerServiceIndex = -1;
    private string destination;
  }
}
