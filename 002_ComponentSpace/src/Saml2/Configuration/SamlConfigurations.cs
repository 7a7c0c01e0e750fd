namespace ComponentSpace.Saml2.Configuration
{
	/// <summary>
	/// Represents the SAML configurations.
	/// </summary>
	public class SamlConfigurations
	{
		/// <summary>
		/// The SAML configurations.
		/// </summary>
		public System.Collections.Generic.IList<SamlConfiguration> Configurations { get; set; }

		/// <summary>
		/// Adds a SAML configuration.
		/// </summary>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		public void Add(SamlConfiguration samlConfiguration)
		{
			if (Configurations == null)
			{
				Configurations = new System.Collections.Generic.List<SamlConfiguration>();
			}

			Configurations.Add(samlConfiguration);
		}
	}
}
