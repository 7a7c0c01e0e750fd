namespace ComponentSpace.SAML2.Configuration
{
	using System;
	using System.IO;
	using System.Text;
	using System.Xml;
	using System.Web.Hosting;
	using ComponentSpace.SAML2.Exceptions;
	using ComponentSpace.SAML2.Utility;
	using System.Web;
	using System.Web.Configuration;

	/// <summary>
	/// Loads and monitors the SAML configuration file.
	/// </summary>
	public static class SAMLConfigurationFile
	{
		#region Private Fields...
		private const string samlConfigurationFileAppSetting = "SAMLConfigFile";
		private const string defaultConfigurationFileName = "saml.config";
		private static string configurationFileName;
		private static ConfigurationChangeMonitor configurationChangeMonitor;
		private static bool reloadOnConfigurationChange = true;
		#endregion

		/// <summary>
		/// Gets the configuration file appSetting.
		/// </summary>
		/// <returns>The appSetting. null if it's not present.</returns>
		private static string GetConfigurationFileAppSetting()
		{
			string fileName = null;

			try
			{
				fileName = WebConfigurationManager.AppSettings[samlConfigurationFileAppSetting];
			}
			catch (Exception exception)
			{
				Diagnostics.Verbose(exception);
			}

			return fileName;
		}

		/// <summary>
		/// Gets the configuration file name.
		/// </summary>
		/// <returns>The configuration file name.</returns>
		private static string GetConfigurationFileName()
		{
			string fileName = GetConfigurationFileAppSetting();

			if (!String.IsNullOrEmpty(fileName))
			{
				return fileName;
			}

			return defaultConfigurationFileName;
		}

		/// <summary>
		/// Called when the configuration changes.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The event.</param>
		private static void OnConfigurationChanged(object sender, ConfigurationChangedEventArgs e)
		{
			var fileName = Path.GetFileName(e.FileName);
			var configurationFileName = Path.GetFileName(SAMLConfigurationFile.configurationFileName);

			if (fileName.ToLower() == configurationFileName.ToLower())
			{
				Diagnostics.Verbose("The configuration {0} has changed and the application is being unloaded.", e.FileName);
				HttpRuntime.UnloadAppDomain();
			}
		}

		/// <summary>
		/// Start monitoring configuration file changes.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		private static void StartMonitoringConfigurationChanges(string fileName)
		{
			StopMonitoringConfigurationChanges();

			configurationChangeMonitor = ConfigurationChangeMonitor.Create(Path.GetDirectoryName(fileName));

			if (configurationChangeMonitor != null)
			{
				configurationChangeMonitor.ConfigurationChanged += OnConfigurationChanged;
				configurationChangeMonitor.Start();
			}
		}

		/// <summary>
		/// Stop monitoring configuration file changes.
		/// </summary>
		private static void StopMonitoringConfigurationChanges()
		{
			if (configurationChangeMonitor != null)
			{
				configurationChangeMonitor.Stop();
				configurationChangeMonitor = null;
			}
		}

		/// <summary>
		/// Gets the absolute file path. A relative path is resolved against the application path.
		/// </summary>
		/// <param name="fileName">The relative or absolute file name.</param>
		/// <returns>The absolute file name.</returns>
		private static string GetAbsoluteFilePath(string fileName)
		{
			string absoluteFileName = fileName;

			if (!Path.IsPathRooted(absoluteFileName))
			{
				string applicationPath = null;

				try
				{
					applicationPath = HttpRuntime.AppDomainAppPath;
				}
				catch (Exception)
				{
					applicationPath = Directory.GetCurrentDirectory();
				}

				if (!String.IsNullOrEmpty(applicationPath))
				{
					absoluteFileName = Path.Combine(applicationPath, fileName);
				}
			}

			return absoluteFileName;
		}

		/// <summary>
		/// Validate the configuration.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		/// <exception cref="SAMLException">The configuration is invalid.</exception>
		public static void Validate(string fileName)
		{
			XmlDocument xmlDocument = Xml.LoadDocumentFromFile(fileName);
			SchemaValidator schemaValidator = new SchemaValidator();

			// Validate the configuration against the configuration XML schema.
			schemaValidator.ValidateConfiguration(xmlDocument);

			// Validate the configuration.
			switch (xmlDocument.DocumentElement.LocalName)
			{
				case "SAMLConfiguration":
					new SAMLConfiguration(xmlDocument.DocumentElement);
					break;

				case "SAMLConfigurations":
					new SAMLConfigurations(xmlDocument.DocumentElement);
					break;
			}
		}

		/// <summary>
		/// Get the SAML configurations from the default file.
		/// </summary>
		/// <returns>The SAML configurations.</returns>
		public static SAMLConfigurations Load()
		{
			return Load(GetConfigurationFileName());
		}

		/// <summary>
		/// Get the SAML configurations from the specified file.
		/// </summary>
		/// <param name="fileName">The relative or absolute file name.</param>
		/// <returns>The SAML configurations.</returns>
		public static SAMLConfigurations Load(string fileName)
		{
			fileName = GetAbsoluteFilePath(fileName);

			Diagnostics.Verbose("Loading the SAML configuration file {0}.", fileName);

			if (!File.Exists(fileName))
			{
				throw new SAMLConfigurationException(String.Format("The SAML configuration {0} doesn't exist.", fileName));
			}

			string documentText = File.ReadAllText(fileName);

			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose("SAML configuration:\r\n{0}", Diagnostics.RedactPasswords(documentText));
			}

			XmlDocument xmlDocument = Xml.LoadDocument(documentText);
			SchemaValidator schemaValidator = new SchemaValidator();

			// Validate the configuration against the configuration XML schema.
			schemaValidator.ValidateConfiguration(xmlDocument);

			SAMLConfigurations samlConfigurations = null;

			// Read the configurations.
			switch (xmlDocument.DocumentElement.LocalName)
			{
				case "SAMLConfiguration":
					samlConfigurations = new SAMLConfigurations();
					samlConfigurations.Configurations.Add(new SAMLConfiguration(xmlDocument.DocumentElement));
					break;

				case "SAMLConfigurations":
					samlConfigurations = new SAMLConfigurations(xmlDocument.DocumentElement);
					break;

				default:
					throw new SAMLConfigurationException(String.Format("The SAML configuration {0} document element is invalid.", fileName));
			}

			Diagnostics.Verbose("The SAML configuration file has been successfully loaded.");

			// Store the file name and update the change monitor.
			SAMLConfigurationFile.configurationFileName = fileName;
			SAMLConfigurationFile.reloadOnConfigurationChange = samlConfigurations.ReloadOnConfigurationChange;

			if (reloadOnConfigurationChange)
			{
				StartMonitoringConfigurationChanges(fileName);
			}
			else
			{
				StopMonitoringConfigurationChanges();
			}

			return samlConfigurations;
		}

		/// <summary>
		/// Save the SAML configuration.
		/// </summary>
		/// <param name="samlConfiguration">The SAML configuration element.</param>
		public static void Save(SAMLConfiguration samlConfiguration)
		{
			Save(samlConfiguration, GetConfigurationFileName());
		}

		/// <summary>
		/// Save the SAML configuration.
		/// </summary>
		/// <param name="samlConfiguration">The SAML configurations element.</param>
		/// <param name="fileName">The relative or absolute file name.</param>
		public static void Save(SAMLConfiguration samlConfiguration, string fileName)
		{
			try
			{
				fileName = GetAbsoluteFilePath(fileName);

				Diagnostics.Verbose("Saving the SAML configuration to {0}.", fileName);

				XmlDocument xmlDocument = Xml.CreateDocument();
				XmlElement xmlElement = samlConfiguration.ToXml(xmlDocument);

				xmlDocument.AppendChild(xmlElement);

				using (XmlTextWriter xmlTextWriter = new XmlTextWriter(fileName, Encoding.UTF8))
				{
					xmlTextWriter.Formatting = Formatting.Indented;
					xmlDocument.Save(xmlTextWriter);
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLConfigurationException(String.Format("The SAML configuration couldn't be saved to {0}.", fileName), exception);
			}
		}

		/// <summary>
		/// Save the SAML configurations.
		/// </summary>
		/// <param name="samlConfigurations">The SAML configurations element.</param>
		public static void Save(SAMLConfigurations samlConfigurations)
		{
			Save(samlConfigurations, GetConfigurationFileName());
		}

		/// <summary>
		/// Save the SAML configurations.
		/// </summary>
		/// <param name="samlConfigurations">The SAML configurations element.</param>
		/// <param name="fileName">The relative or absolute file name.</param>
		public static void Save(SAMLConfigurations samlConfigurations, string fileName)
		{
			try
			{
				fileName = GetAbsoluteFilePath(fileName);

				Diagnostics.Verbose("Saving the SAML configurations to {0}.", fileName);

				XmlDocument xmlDocument = Xml.CreateDocument();
				XmlElement xmlElement;

				if (samlConfigurations.Configurations.Count == 1 &&
				    samlConfigurations.ReloadOnConfigurationChange &&
				    samlConfigurations.ValidateMessagesAgainstSchema)
				{
					xmlElement = samlConfigurations.Configurations[0].ToXml(xmlDocument);
				}
				else
				{
					xmlElement = samlConfigurations.ToXml(xmlDocument);
				}

				xmlDocument.AppendChild(xmlElement);

				using (XmlTextWriter xmlTextWriter = new XmlTextWriter(fileName, Encoding.UTF8))
				{
					xmlTextWriter.Formatting = Formatting.Indented;
					xmlDocument.Save(xmlTextWriter);
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLConfigurationException(String.Format("The SAML configurations couldn't be saved to {0}.", fileName), exception);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the configuration should be reloaded on configuration change.
		/// </summary>
		/// <value>
		///   <c>true</c> if the configuration should is to be reloaded; otherwise, <c>false</c>.
		/// </value>
		public static bool ReloadOnConfigurationChange
		{
			get { return reloadOnConfigurationChange; }

			set
			{
				reloadOnConfigurationChange = value;

				if (reloadOnConfigurationChange)
				{
					if (!String.IsNullOrEmpty(configurationFileName))
					{
						StartMonitoringConfigurationChanges(configurationFileName);
					}
				}
				else
				{
					StopMonitoringConfigurationChanges();
				}
			}
		}
	}
}
