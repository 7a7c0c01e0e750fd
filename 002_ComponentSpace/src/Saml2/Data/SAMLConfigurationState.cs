using System;

namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// Class that represents the SAML configuration state.
	/// </summary>
	[Serializable]
	internal class SAMLConfigurationState
	{
		string configurationName;

        /// <summary>
		/// Get or set the configuration name.
		/// </summary>
		public string ConfigurationName
		{
			get
			{
				return configurationName;
			}
			set
			{
				configurationName = value;
			}
		}
	}
}
