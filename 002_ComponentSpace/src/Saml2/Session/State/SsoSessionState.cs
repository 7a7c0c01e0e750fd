namespace ComponentSpace.Saml2.Session.State
{
	using System.Collections.Generic;
    using System.Text;

	/// <summary>
	/// Represents an SSO session state.
	/// </summary>
	class SsoSessionState
    {
        /// <summary>
        /// The SAML partner name.
        /// </summary>
        public string PartnerName { get; set; }

        /// <summary>
        /// The name ID.
        /// </summary>
        public string NameID { get; set; }

        /// <summary>
        /// Gets or sets the session indexes.
        /// </summary>
        public IList<string> SessionIndexes { get; set; } = new List<string>();

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            StringBuilder diagnosticInformation = new StringBuilder();

            diagnosticInformation.AppendLine($"Partner name: {PartnerName}");
            diagnosticInformation.AppendLine($"Name ID: {NameID}");

            if (SessionIndexes != null)
            {
                foreach (string sessionIndex in SessionIndexes)
                {
                    diagnosticInformation.AppendLine($"Session index: {sessionIndex}");
                }
            }

            return diagnosticInformation.ToString();
        }
    }
}
