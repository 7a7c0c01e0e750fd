namespace ComponentSpace.Saml2.Session.State
{
	using System.Text;

	/// <summary>
	/// Represents a SAML configuration state.
	/// </summary>
	class ConfigurationState
    {
        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        public string ConfigurationName { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            StringBuilder diagnosticInformation = new StringBuilder();
            diagnosticInformation.AppendLine($"Configuration name: {ConfigurationName}");

            return diagnosticInformation.ToString();
        }
    }
}
