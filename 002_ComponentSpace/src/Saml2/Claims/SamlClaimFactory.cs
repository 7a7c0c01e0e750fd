#region Using directives

using System.Security.Claims;
using ComponentSpace.Saml2.Assertions;

#endregion

namespace ComponentSpace.Saml2.Claims
{
  /// <summary>
  /// SAML claim factory.
  /// </summary>
  public class SamlClaimFactory : AbstractSamlClaimFactory
  {
    /// <summary>
    /// Create the claims from the specified SAML user ID and attributes.
    /// </summary>
    /// <param name="partnerName">The partner name.</param>
    /// <param name="userID">The user ID.</param>
    /// <param name="attributes">The attributes.</param>
    /// <returns>The list of claims created.</returns>
    public override IList<Claim> CreateClaims(string partnerName, string userID, IList<SamlAttribute> attributes)
    {
      IList<Claim> claims = new List<Claim>();

      // Create the user ID claim.
      if (!string.IsNullOrEmpty(userID))
      {
        claims.Add(new Claim(ClaimTypes.NameIdentifier, userID));
        claims.Add(new Claim(ClaimTypes.Name, userID));
      }

      // Create attribute claims.
      if (attributes != null)
      {
        foreach (SamlAttribute attribute in attributes)
        {
          foreach (AttributeValue attributeValue in attribute.AttributeValues)
          {
            claims.Add(new Claim(attribute.Name, attributeValue.ToString()));
          }
        }
      }

      return claims;
    }

    /// <summary>
    /// Creates the SAML user ID from the specified claims principal.
    /// </summary>
    /// <param name="partnerName">The partner name.</param>
    /// <param name="claimsPrincipal">The claims principal.</param>
    /// <returns>The SAML user ID created.</returns>
    public override string CreateSamlUserID(string partnerName, ClaimsPrincipal claimsPrincipal)
    {
      return claimsPrincipal.Identity.Name;
    }

    /// <summary>
    /// Creates the SAML attributes from the specified claims principal.
    /// </summary>
    /// <param name="partnerName">The partner name.</param>
    /// <param name="claimsPrincipal">The claims principal.</param>
    /// <returns>The list of SAML attributes created.</returns>
    public override IList<SamlAttribute> CreateSamlAttributes(string partnerName, ClaimsPrincipal claimsPrincipal)
    {
      if (!(claimsPrincipal.Identity is ClaimsIdentity))
      {
        return null;
      }

      List<SamlAttribute> attributes = new List<SamlAttribute>();

      foreach (Claim claim in ((ClaimsIdentity)claimsPrincipal.Identity).Claims)
      {
        attributes.Add(new SamlAttribute(claim.Type, claim.Value));
      }

      return attributes;
    }
  }
}
