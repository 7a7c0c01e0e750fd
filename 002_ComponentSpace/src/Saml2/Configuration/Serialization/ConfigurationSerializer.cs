namespace ComponentSpace.Saml2.Configuration.Serialization
{
	/// <summary>
	/// Serializes a SamlConfiguration instance to a JSON string in the schema defined by the SAML configuration JSON schema.
	/// </summary>
	public static class ConfigurationSerializer
	{
		/// <summary>
		/// Serializes the SAML configurations.
		/// </summary>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		/// <param name="rootPropertyName">The optional name of the root property within the JSON configuration.</param>
		/// <param name="includeSchemaDeclaration">True to include the SAML schema declaration.</param>
		/// <returns>The JSON configuration.</returns>
		public static string Serialize(SamlConfiguration samlConfiguration, string rootPropertyName = "SAML", bool includeSchemaDeclaration = true)
		{
			return Serialize(new SamlConfigurations() { Configurations = new List<SamlConfiguration> { samlConfiguration } }, rootPropertyName, includeSchemaDeclaration);
		}

		/// <summary>
		/// Serializes SAML configurations.
		/// </summary>
		/// <param name="samlConfigurations">The SAML configurations.</param>
		/// <param name="rootPropertyName">The optional name of the root property within the JSON configuration.</param>
		/// <param name="includeSchemaDeclaration">True to include the SAML schema declaration.</param>
		/// <returns>The JSON configuration.</returns>
		public static string Serialize(SamlConfigurations samlConfigurations, string rootPropertyName = "SAML", bool includeSchemaDeclaration = true)
		{
			try
			{
				dynamic root = new System.Dynamic.ExpandoObject();
				var schema = root as IDictionary<string, object>;
				schema[rootPropertyName] = new Dictionary<string, object>();
				var samlProperty = schema[rootPropertyName] as IDictionary<string, object>;

				if (includeSchemaDeclaration)
				{
					samlProperty["$schema"] = "https://www.componentspace.com/schemas/saml-config-schema-v1.0.json";
				}

				samlProperty["Configurations"] = samlConfigurations.Configurations;

				var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
				{
					DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore,
					ContractResolver = new Serialization.ConfigurationContractResolver()
				};

				return Newtonsoft.Json.JsonConvert.SerializeObject(root, Newtonsoft.Json.Formatting.Indented, jsonSerializerSettings);
			}
			catch (Exception exception)
			{
				throw new Exceptions.SamlException("The SAML configuration couldn't be serialized.", exception);
			}
		}
	}
}
