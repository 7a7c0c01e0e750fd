namespace ComponentSpace.Saml2.Configuration.Serialization
{
	/// <summary>
	/// Deserializes the configuration into a SamlConfiguration instance.
	/// </summary>
	public static class ConfigurationDeserializer
	{
		/// <summary>
		/// Deserializes the configuration loaded from the specified file.
		/// </summary>
		/// <param name="fileName">The configuration file name.</param>
		/// <param name="jsonPath">A JSON path to the configuration inside the configuration file.</param>
		/// <returns>The SAML configurations.</returns>
		/// <exception cref="Exceptions.SamlException">If the configuration couldn't be deserialized.</exception>
		public static SamlConfigurations Deserialize(string fileName, string jsonPath)
		{
			try
			{
				var jObject = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(fileName));
				var jToken = jObject.SelectToken(jsonPath);
				var configurations = jToken.ToObject<SamlConfigurations>();
						
				return configurations;
			}
			catch (Exception exception)
			{
				throw new Exceptions.SamlException("The SAML configuration couldn't be deserialized.", exception);
			}
		}
	}
}
