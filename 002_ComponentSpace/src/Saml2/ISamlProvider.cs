using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Protocols;
using System.Threading.Tasks;

namespace ComponentSpace.Saml2
{
	/// <summary>
	/// SAML identity provider or service provider interface.
	/// </summary>
	public interface ISamlProvider : IArtifactResolver
	{
		/// <summary>
		/// Set the configuration name.
		/// </summary>
		/// <param name="configurationName">Configuration name.</param>
		Task SetConfigurationNameAsync(string configurationName);

		/// <summary>
		/// Get the status.
		/// </summary>
		/// <returns>SSO status.</returns>
		Task<ISsoStatus> GetStatusAsync();

		/// <summary>
		/// Peek the message type of the last received message.
		/// </summary>
		/// <returns>Message type.</returns>
		Task<SamlMessageType> PeekMessageTypeAsync();

		/// <summary>
		/// Clear session data.
		/// </summary>
		/// <param name="partnerName">Name of the partner.</param>
		Task ClearSessionAsync(string partnerName = null);
	}
}
