using Microsoft.AspNetCore.Authentication;
using System.Collections.Generic;
using System.Linq;

namespace ComponentSpace.Saml2.Authentication
{
	class SamlAuthenticationState
	{
		/// <summary>
		/// The state properties.
		/// </summary>
		public IDictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

		/// <summary>
		/// Constructor.
		/// </summary>
		public SamlAuthenticationState()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="authenticationProperties">The authentication properties.</param>
		public SamlAuthenticationState(AuthenticationProperties authenticationProperties)
		{
			if (authenticationProperties?.Items != null)
			{
				Properties = authenticationProperties.Items.ToDictionary(p => p.Key, p => p.Value);
			}
		}

		/// <summary>
		/// Get the state property.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>The property value.</returns>
		public string? GetProperty(string key)
		{
			if (!Properties.ContainsKey(key))
			{
				return null;
			}

			return Properties[key];
		}
	}
}
