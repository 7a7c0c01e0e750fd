using ComponentSpace.Saml2.Events;
using System.Threading.Tasks;

namespace ComponentSpace.Saml2
{
	/// <summary>
	/// SAML service provider interface.
	/// </summary>
	public interface ISamlServiceProvider : ISamlProvider, IArtifactResolver
	{
		/// <summary>
		/// Initiate SSO.
		/// </summary>
		/// <param name="partnerName">Partner name.</param>
		/// <param name="relayState">Relay state.</param>
		/// <param name="ssoOptions">SSO options.</param>
		Task InitiateSsoAsync(string partnerName = null, string relayState = null, ISsoOptions ssoOptions = null);

		/// <summary>
		/// Receive SSO.
		/// </summary>
		/// <returns>Service provider SSO result</returns>
		Task<ISpSsoResult> ReceiveSsoAsync();

		/// <summary>
		/// Initiate SLO using cached partner data.
		/// </summary>
		/// <param name="partnerName">Partner name.</param>
		/// <param name="logoutReason">Logout reason.</param>
		/// <param name="relayState">Relay state.</param>
		Task InitiateSloAsync(string partnerName = null, string logoutReason = null, string relayState = null);

		/// <summary>
		/// Receive SLO.
		/// </summary>
		/// <returns>Single logout result</returns>
		Task<ISloResult> ReceiveSloAsync();

		/// <summary>
		/// Send SLO using cached partner data.
		/// </summary>
		/// <param name="errorMessage">Error message.</param>
		/// <param name="correlationID">Correlation ID.</param>
		Task SendSloAsync(string errorMessage = null, string correlationID = null);

		/// <summary>
		/// Gets or sets the events.
		/// </summary>
		ISamlServiceProviderEvents Events { get; set; }

	}
}
