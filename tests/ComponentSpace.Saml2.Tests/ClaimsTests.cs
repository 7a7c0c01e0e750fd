/*
 * Checks the claim factory's mapping between SAML user IDs, attributes and claims in both
 * directions, and each SamlMappingRule rule applied on its own. Attributes builds a fresh
 * three-attribute list for every case. Apply runs one rule against a user ID and list passed by
 * reference and returns both, and Value reads one attribute's text by name.
 */
using System.Security.Claims;
using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Claims;
using ComponentSpace.Saml2.Configuration.MappingRules;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

public class ClaimsTests
{
	/// <summary>
	/// The first attribute has a URI name and the friendly name "mail", and rules below match it by
	/// either. A new list on each call keeps one rule's changes out of the next case.
	/// </summary>
	private static IList<SamlAttribute> Attributes() =>
	[
		new SamlAttribute("urn:oid:0.9.2342.19200300.100.1.3", "urn:oasis:names:tc:SAML:2.0:attrname-format:uri", "mail", "alice@example.com"),
		new SamlAttribute("givenName", "Alice"),
		new SamlAttribute("role", "admin")
	];

	/// <summary>
	/// A null name or value is forced through the non-nullable properties; the refs let a rule
	/// replace the user ID and even the list, as when it starts from a null list.
	/// </summary>
	private static (string? UserID, IList<SamlAttribute> Attributes) Apply(string? userID, IList<SamlAttribute> attributes, string rule, string? name = null, string? value = null)
	{
		var mappingRule = new SamlMappingRule { Rule = rule, Name = name!, Value = value! };

		mappingRule.Apply(ref userID!, ref attributes);

		return (userID, attributes);
	}

	/// <summary>
	/// SingleOrDefault throws if two attributes share the name, and a missing one gives null.
	/// </summary>
	private static string? Value(IList<SamlAttribute> attributes, string name) => attributes.SingleOrDefault(a => a.Name == name)?.ToString();

	// The claim factory turns the SAML identity into claims and claims into the SAML identity.
	[Fact]
	public void ClaimFactoryMapsBetweenSamlAttributesAndClaims()
	{
		using var serviceProvider = JoinedServices.Build();
		var claimFactory = serviceProvider.GetRequiredService<ISamlClaimFactory>();

		var attributes = Attributes();
		// A second role value must yield a second role claim.
		attributes[2].AttributeValues.Add(new AttributeValue("auditor"));

		var claims = claimFactory.CreateClaims("https://idp.example.com", "alice", attributes);

		// The user ID becomes both the name identifier claim and the name claim.
		Assert.Equal("alice", claims.Single(c => c.Type == ClaimTypes.NameIdentifier).Value);
		Assert.Equal("alice", claims.Single(c => c.Type == ClaimTypes.Name).Value);
		Assert.Equal(["admin", "auditor"], claims.Where(c => c.Type == "role").Select(c => c.Value));

		var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, "saml"));

		// Going back from claims, the user ID and the mail attribute with its URI name come out
		// again.
		Assert.Equal("alice", claimFactory.CreateSamlUserID("https://sp.example.com", principal));
		Assert.Equal(["alice@example.com"], claimFactory.CreateSamlAttributes("https://sp.example.com", principal).Where(a => a.Name == "urn:oid:0.9.2342.19200300.100.1.3").Select(a => a.ToString()));
		// No user ID and no attributes give no claims.
		Assert.Empty(claimFactory.CreateClaims("https://idp.example.com", null!, null!));
	}

	[Fact]
	public void ClaimsCarryTheTextOfReceivedAttributeValuesAndTheXmlOfElementValues()
	{
		using var serviceProvider = JoinedServices.Build();
		var xmlDocument = new System.Xml.XmlDocument();

		// The first value is escaped text, the second an element with its own namespace.
		xmlDocument.LoadXml(
			"<saml:Attribute xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" Name=\"department\">" +
			"<saml:AttributeValue>R&amp;D &lt;EU&gt;</saml:AttributeValue>" +
			"<saml:AttributeValue><x:team xmlns:x=\"urn:x\">a</x:team></saml:AttributeValue>" +
			"</saml:Attribute>");

		var claims = serviceProvider.GetRequiredService<ISamlClaimFactory>().CreateClaims("https://idp.example.com", "alice", [new SamlAttribute(xmlDocument.DocumentElement!)]);

		// Text is unescaped, and the element value is its XML with the namespace declaration kept.
		Assert.Equal(["R&D <EU>", "<x:team xmlns:x=\"urn:x\">a</x:team>"], claims.Where(c => c.Type == "department").Select(c => c.Value));
	}

	[Fact]
	public void ClearAndKeepAndRemoveRules()
	{
		// Clear drops the user ID as well as every attribute.
		var cleared = Apply("alice", Attributes(), SamlMappingRule.RuleNames.Clear);
		Assert.Null(cleared.UserID);
		Assert.Empty(cleared.Attributes);

		// Keep matches names or friendly names from a comma separated list.
		var kept = Apply("alice", Attributes(), SamlMappingRule.RuleNames.Keep, "mail, role");
		Assert.Equal("alice", kept.UserID);
		// "mail" matched the friendly name, and the kept attributes stay in their original order.
		Assert.Equal(["urn:oid:0.9.2342.19200300.100.1.3", "role"], kept.Attributes.Select(a => a.Name));

		var removed = Apply("alice", Attributes(), SamlMappingRule.RuleNames.Remove, "givenName,mail");
		Assert.Equal(["role"], removed.Attributes.Select(a => a.Name));

		// Remove with no name removes the user ID.
		Assert.Null(Apply("alice", Attributes(), SamlMappingRule.RuleNames.Remove).UserID);

		// An unknown rule changes nothing.
		var unknown = Apply("alice", Attributes(), "Upper", "role");
		Assert.Equal("alice", unknown.UserID);
		Assert.Equal(3, unknown.Attributes.Count);
	}

	[Fact]
	public void ConstantRuleSetsTheUserIDOrAnAttribute()
	{
		// With no name the constant goes to the user ID; with a name it replaces, adds or, when
		// null, drops that attribute.
		Assert.Equal("guest", Apply("alice", Attributes(), SamlMappingRule.RuleNames.Constant, value: "guest").UserID);

		var replaced = Apply("alice", Attributes(), SamlMappingRule.RuleNames.Constant, "mail", "nobody@example.com");
		Assert.Equal("nobody@example.com", Value(replaced.Attributes, "urn:oid:0.9.2342.19200300.100.1.3"));

		var added = Apply("alice", null!, SamlMappingRule.RuleNames.Constant, "department", "sales");
		Assert.Equal("sales", Value(added.Attributes, "department"));

		var dropped = Apply("alice", Attributes(), SamlMappingRule.RuleNames.Constant, "role", null);
		Assert.Null(Value(dropped.Attributes, "role"));
	}

	[Fact]
	public void CopyRuleCopiesBetweenTheUserIDAndAttributes()
	{
		// A value alone names the source attribute, which is copied into the user ID while the
		// attribute stays.
		var fromAttribute = Apply("alice", Attributes(), SamlMappingRule.RuleNames.Copy, value: "mail");
		Assert.Equal("alice@example.com", fromAttribute.UserID);
		Assert.Equal(3, fromAttribute.Attributes.Count);

		// A name alone copies the user ID into a new attribute of that name.
		var toAttribute = Apply("alice", Attributes(), SamlMappingRule.RuleNames.Copy, "uid");
		Assert.Equal("alice", toAttribute.UserID);
		Assert.Equal("alice", Value(toAttribute.Attributes, "uid"));

		var betweenAttributes = Apply("alice", Attributes(), SamlMappingRule.RuleNames.Copy, "firstName", "givenName");
		Assert.Equal("Alice", Value(betweenAttributes.Attributes, "firstName"));
		Assert.Equal("Alice", Value(betweenAttributes.Attributes, "givenName"));

		// Copying from a missing attribute leaves the user ID null.
		Assert.Null(Apply("alice", Attributes(), SamlMappingRule.RuleNames.Copy, value: "missing").UserID);
	}

	[Fact]
	public void RenameRuleMovesBetweenTheUserIDAndAttributes()
	{
		// Rename works like Copy but removes the source, whether that is an attribute or the user
		// ID.
		var fromAttribute = Apply("alice", Attributes(), SamlMappingRule.RuleNames.Rename, value: "mail");
		Assert.Equal("alice@example.com", fromAttribute.UserID);
		Assert.DoesNotContain(fromAttribute.Attributes, a => a.FriendlyName == "mail");

		var toAttribute = Apply("alice", Attributes(), SamlMappingRule.RuleNames.Rename, "uid");
		Assert.Null(toAttribute.UserID);
		Assert.Equal("alice", Value(toAttribute.Attributes, "uid"));

		var renamed = Apply("alice", Attributes(), SamlMappingRule.RuleNames.Rename, "firstName", "givenName");
		Assert.Equal("Alice", Value(renamed.Attributes, "firstName"));
		Assert.Null(Value(renamed.Attributes, "givenName"));
	}
}
