using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Events;
using ComponentSpace.Saml2.Protocols;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ComponentSpace.Saml2
{
	/// <summary>
	/// SAML identity provider interface.
	/// </summary>
	public interface ISamlIdentityProvider : ISamlProvider, IArtifactResolver
	{
		/// <summary>
		/// Initiate SSO.
		/// </summary>
		/// <param name="partnerName">Partner name.</param>
		/// <param name="userID">User ID.</param>
		/// <param name="attributes">Attributes.</param>
		/// <param name="relayState">Relay state.</param>
		/// <param name="authnContext">Authentication context.</param>
		/// <param name="nameIDFormat">Name ID format.</param>
		Task InitiateSsoAsync(string partnerName = null, string userID = null, IList<SamlAttribute> attributes = null, string relayState = null, string authnContext = null, string nameIDFormat = null);

		/// <summary>
		/// Receive SSO.
		/// </summary>
		/// <returns>Identity provider SSO result</returns>
		Task<IIdpSsoResult> ReceiveSsoAsync();

		/// <summary>
		/// Send SSO using cached partner data.
		/// </summary>
		/// <param name="userID">User ID.</param>
		/// <param name="attributes">Attributes.</param>
		/// <param name="authnContext">Authentication context.</param>
		/// <param name="nameIDFormat">Name ID format.</param>
		/// <param name="correlationID">Correlation ID.</param>
		Task SendSsoAsync(string userID = null, IList<SamlAttribute> attributes = null, string authnContext = null, string nameIDFormat = null, string correlationID = null);

		/// <summary>
		/// Send failed SSO using cached partner data.
		/// </summary>
		/// <param name="status">Status.</param>
		/// <param name="correlationID">Correlation ID.</param>
		Task SendSsoAsync(Status status, string correlationID = null);

		/// <summary>
		/// Initiate SLO using cached partner data.
		/// </summary>
		/// <param name="logoutReason">Logout reason.</param>
		/// <param name="relayState">Relay state.</param>
		Task InitiateSloAsync(string logoutReason = null, string relayState = null);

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
		ISamlIdentityProviderEvents Events { get; set; }
	}
}
