using ComponentSpace.Saml2.Assertions;
using System.Collections.Generic;
using System.Security.Claims;

namespace ComponentSpace.Saml2.Claims
{
	/// <summary>
	/// Interface for claim factories.
	/// </summary>
	public interface ISamlClaimFactory
	{
		/// <summary>
		/// Create the claims.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="userID">The user ID.</param>
		/// <param name="attributes">The attributes.</param>
		/// <returns>
		/// The claims.
		/// </returns>
		IList<Claim> CreateClaims(string partnerName, string userID, IList<SamlAttribute> attributes);

		/// <summary>
		/// Create the SAML user ID.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="claimsPrincipal">The claims principal.</param>
		/// <returns>
		/// The SAML user ID.
		/// </returns>
		string CreateSamlUserID(string partnerName, ClaimsPrincipal claimsPrincipal);

		/// <summary>
		/// Creates the SAML attributes.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="claimsPrincipal">The claims principal.</param>
		/// <returns>
		/// The SAML attributes.
		/// </returns>
		IList<SamlAttribute> CreateSamlAttributes(string partnerName, ClaimsPrincipal claimsPrincipal);
	}
}
