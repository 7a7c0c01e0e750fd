namespace ComponentSpace.Saml2.Session.State
{
    using System.Text;

    /// <summary>
    /// Represents the SAML state.
    /// </summary>
    class SamlState
    {
        /// <summary>
        /// Gets or sets the configuration state.
        /// </summary>
        public ConfigurationState ConfigurationState { get; set; }

        /// <summary>
        /// Gets or sets the IdP session state.
        /// </summary>
        public IdentityProviderSessionState IdentityProviderSessionState { get; set; }

        /// <summary>
        /// Gets or sets the SP session state.
        /// </summary>
        public ServiceProviderSessionState ServiceProviderSessionState { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            StringBuilder diagnosticInformation = new StringBuilder();

            if (ConfigurationState != null)
            {
                diagnosticInformation.AppendLine("Configuration state:");
                diagnosticInformation.Append(ConfigurationState.ToString());
            }

            if (IdentityProviderSessionState != null)
            {
                diagnosticInformation.AppendLine("IdP state:");
                diagnosticInformation.Append(IdentityProviderSessionState.ToString());
            }

            if (ServiceProviderSessionState != null)
            {
                diagnosticInformation.AppendLine("SP state:");
                diagnosticInformation.Append(ServiceProviderSessionState.ToString());
            }

            return diagnosticInformation.ToString();
        }
    }
}
