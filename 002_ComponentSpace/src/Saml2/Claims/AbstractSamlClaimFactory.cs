#region Using directives

using System.Security.Claims;
using ComponentSpace.Saml2.Assertions;

#endregion

namespace ComponentSpace.Saml2.Claims
{
  /// <summary>
  /// Abstract SAML claim factory that can be derived from to create application specific claims.
  /// Override only the methods that are required.
  /// </summary>
  public abstract class AbstractSamlClaimFactory : ISamlClaimFactory
  {
    #region ISamlClaimFactory Members

    /// <summary>
    /// Creates the claims from the specified SAML user ID and attributes.
    /// Override to create application specific claims.
    /// </summary>
    /// <param name="partnerName">The partner name.</param>
    /// <param name="userID">The user ID.</param>
    /// <param name="attributes">The attributes.</param>
    /// <returns>The list of claims created.</returns>
    public virtual IList<Claim> CreateClaims(string partnerName, string userID, IList<SamlAttribute> attributes)
    {
      return null;
    }

    /// <summary>
    /// Creates the SAML user ID from the specified claims principal.
    /// Override to create application specific claims.
    /// </summary>
    /// <param name="partnerName">The partner name.</param>
    /// <param name="claimsPrincipal">The claims principal.</param>
    /// <returns>The SAML user ID created.</returns>
    public virtual string CreateSamlUserID(string partnerName, ClaimsPrincipal claimsPrincipal)
    {
      return null;
    }

    /// <summary>
    /// Creates the SAML attributes from the specified claims principal.
    /// Override to create application specific claims.
    /// </summary>
    /// <param name="partnerName">The partner name.</param>
    /// <param name="claimsPrincipal">The claims principal.</param>
    /// <returns>The list of attributes created.</returns>
    public virtual IList<SamlAttribute> CreateSamlAttributes(string partnerName, ClaimsPrincipal claimsPrincipal)
    {
      return null;
    }

    #endregion
  }
}
