namespace ComponentSpace.Saml2.Session.State
{
	using System.Text;

	/// <summary>
	/// Represents a SAML IdP session state.
	/// </summary>
	class IdentityProviderSessionState : ProviderSessionState
    {
        /// <summary>
        /// The reason for the logout.
        /// </summary>
        public string LogoutReason { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            StringBuilder diagnosticInformation = new StringBuilder();
            diagnosticInformation.Append(base.ToString());

            if (!string.IsNullOrEmpty(LogoutReason))
            {
                diagnosticInformation.AppendLine($"Logout reason: {LogoutReason}");
            }

            return diagnosticInformation.ToString();
        }
    }
}
