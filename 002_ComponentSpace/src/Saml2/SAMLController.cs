using System;
using System.Security.Cryptography.Xml;

using ComponentSpace.SAML2.Data;
using ComponentSpace.SAML2.Certificates;
using ComponentSpace.SAML2.Configuration;
using ComponentSpace.SAML2.Configuration.Resolver;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2
{
  /// <summary>
  /// The SAML controller.
  /// </summary>
  public static class SAMLController
  {
    /// <summary>
    /// Object for locking under multithreading.
    /// </summary>
    private static object initializationLock = new Object();
    private static bool initialized;

    /// <summary>
    /// The SSO session store.
    /// </summary>
    private static ISSOSessionStore ssoSessionStore = new InMemorySSOSessionStore();

    /// <summary>
    /// The ID cache.
    /// </summary>
    private static IIDCache idCache = new InMemoryIDCache();

    /// <summary>
    /// The certificate manager.
    /// </summary>
    private static ICertificateManager certificateManager = new CertificateManager(new CachedCertificateLoader(new CertificateLoader()));

    /// <summary>
    /// The saml configurations, which can be either defined manually or loaded from a configuration file.
    /// </summary>
    private static SAMLConfigurations samlConfigurations = new SAMLConfigurations();

    /// <summary>
    /// The resolver used for querying the saml configurations.
    /// </summary>
    private static ISAMLConfigurationResolver samlConfigurationResolver;

    /// <summary>
    /// Loads the saml configuration state from the session.
    /// </summary>
    /// <returns>The saml configuration state.</returns>
    private static SAMLConfigurationState LoadSAMLConfigurationState()
    {
      SAMLConfigurationState samlConfigurationState = null;

      if (ssoSessionStore != null)
      {
        // Load the saml configuration state from the session.
        samlConfigurationState = (SAMLConfigurationState) ssoSessionStore.Load(typeof(SAMLConfigurationState));
      }

      if (samlConfigurationState == null)
      {
        // Create a new saml configuration state.
        samlConfigurationState = new SAMLConfigurationState();
      }

      return samlConfigurationState;
    }

    /// <summary>
    /// Save the saml configuration state to the session.
    /// </summary>
    /// <param name="samlConfigurationState">The saml configuration state.</param>
    private static void SaveSAMLConfigurationState(SAMLConfigurationState samlConfigurationState)
    {
      if (ssoSessionStore == null)
      {
        return;
      }
      
      ssoSessionStore.Save(samlConfigurationState);
    }

    /// <summary>
    /// Initialize the SAML environment.
    /// </summary>
    public static void Initialize()
    {
      // Fast unlocked check for initialized state.
      if (initialized)
      {
        return;
      }

      lock (initializationLock)
      {
        if (initialized)
        {
          return;
        }

        Diagnostics.Verbose("Initializing the SAML environment.");

        if (samlConfigurationResolver == null)
        {
          if (samlConfigurations.Configurations.Count == 0)
          {
            // Load the configuration file.
            samlConfigurations = SAMLConfigurationFile.Load();
          }

          // Use the default configuration resolver to resolve from configuration file.
          samlConfigurationResolver = new ComponentSpace.SAML2.Configuration.Resolver.SAMLConfigurationResolver(samlConfigurations);
        }

        Diagnostics.Verbose("The SAML environment has been successfully initialized.");

        initialized = true;
      }
    }

    /// <summary>
    /// Uninitialize the SAML environment.
    /// </summary>
    public static void Uninitialize()
    {
      Diagnostics.Verbose("Uninitializing the SAML environment.");

      samlConfigurationResolver = null;
      samlConfigurations.Configurations.Clear();

      initialized = false;

      Diagnostics.Verbose("The SAML environment has been successfully uninitialized.");
    }

    /// <summary>
    /// Gets or sets the SSO session store.
    /// </summary>
    /// <value>
    /// The SSO session store.
    /// </value>
    public static ISSOSessionStore SSOSessionStore
    {
      get
      {
        return ssoSessionStore;
      }

      set
      {
        ssoSessionStore = value;

        Diagnostics.Verbose("The SSO session store is {0}.", ssoSessionStore.GetType().Name);
      }
    }

    /// <summary>
    /// Gets or sets the ID cache.
    /// </summary>
    /// <value>
    /// The ID cache.
    /// </value>
    public static IIDCache IDCache
    {
      get
      {
        return idCache;
      }

      set
      {
        idCache = value;

        Diagnostics.Verbose("The ID cache is {0}.", idCache.GetType().Name);
      }
    }

    /// <summary>
    /// Gets or sets the certificate manager.
    /// </summary>
    /// <value>
    /// The certificate manager.
    /// </value>
    public static ICertificateManager CertificateManager
    {
      get
      {
        return certificateManager;
      }

      set
      {
        certificateManager = value;

        Diagnostics.Verbose("The certificate manager is {0}.", certificateManager.GetType().Name);
      }
    }

    /// <summary>
    /// Gets or sets whether messages should be validated against the schema.
    /// </summary>
    /// <value>
    /// <c>true</c> if messages should be validated against the schema; otherwise, <c>false</c>.
    /// </value>
    public static bool ValidateMessagesAgainstSchema
    {
      get
      {
        return samlConfigurations.ValidateMessagesAgainstSchema;
      }

      set
      {
        samlConfigurations.ValidateMessagesAgainstSchema = value;
      }
    }

    /// <summary>
    /// Gets or sets the saml configuration resolver.
    /// </summary>
    /// <value>
    /// The saml configuration resolver.
    /// </value>
    public static ISAMLConfigurationResolver ConfigurationResolver
    {
      get
      {
        return samlConfigurationResolver;
      }

      set
      {
        samlConfigurationResolver = value;

        Diagnostics.Verbose("The SAML configuration resolver is {0}.", samlConfigurationResolver.GetType().Name);
      }
    }

    /// <summary>
    /// Gets or sets the saml configurations.
    /// </summary>
    /// <value>
    /// The configuration.
    /// </value>
    public static SAMLConfigurations Configurations
    {
      get
      {
        return samlConfigurations;
      }

      set
      {
        samlConfigurations = value;
        samlConfigurationResolver = new SAMLConfigurationResolver(samlConfigurations);

        if (Diagnostics.VerboseEnabled)
        {
          Diagnostics.Verbose("The SAML configurations have been set.");
          Diagnostics.Verbose(samlConfigurations);
        }
      }
    }

    /// <summary>
    /// Gets or sets the saml configuration name.
    /// </summary>
    /// <value>
    /// The saml configuration name.
    /// </value>
    public static string ConfigurationName
    {
      get
      {
        SAMLConfigurationState samlConfigurationState = LoadSAMLConfigurationState();

        // Return the saml configuration name from the state.
        return samlConfigurationState.ConfigurationName;
      }

      set
      {
        SAMLConfigurationState samlConfigurationState = LoadSAMLConfigurationState();

        // Save the saml configuration name.
        samlConfigurationState.ConfigurationName = value;

        SaveSAMLConfigurationState(samlConfigurationState);

        Diagnostics.Verbose("The configuration name for the session ({0}) is {1}.", ssoSessionStore.SessionID, samlConfigurationState.ConfigurationName);
      }
    }

    /// <summary>
    /// Gets or sets the saml configuration.
    /// </summary>
    /// <value>
    /// The configuration.
    /// </value>
    public static SAMLConfiguration Configuration
    {
      get
      {
        // Return the one and only configuration.
        if (samlConfigurations.Configurations.Count == 1)
        {
          return samlConfigurations.Configurations[0];
        }
        else
        {
          return null;
        }
      }

      set
      {
        // Clear and sets the saml configuration.
        samlConfigurations = new SAMLConfigurations();
        samlConfigurations.Configurations.Add(value);

        samlConfigurationResolver = new SAMLConfigurationResolver(samlConfigurations);

        if (Diagnostics.VerboseEnabled)
        {
          Diagnostics.Verbose("The SAML configuration has been set.");
          Diagnostics.Verbose(value);
        }
      }
    }

    /// <summary>
    /// Deletes the SSO session.
    /// </summary>
    public static void DeleteSSOSession()
    {
      Diagnostics.Verbose("The SAML session {0} is being deleted.", ssoSessionStore.SessionID);

      ssoSessionStore.Delete(typeof(SAMLConfigurationState));

      ssoSessionStore.Delete(typeof(IdentityProviderSession));
      ssoSessionStore.Delete(typeof(ServiceProviderSession));
    }
  }
}
