/*
 * Represents a SAML 2.0 LogoutRequest. It names the principal to sign out by a base, plain or
 * encrypted identifier, and carries any session indexes, an optional reason and an optional expiry
 * time. The XML constructor lets the base class parse first, checks the element, reads the Reason
 * and NotOnOrAfter attributes and sorts the children by type; ToXml writes them back in a fixed
 * order. IsWithinTimePeriod compares the current UTC time with NotOnOrAfter widened by a clock
 * skew, and logs the values when the request has expired.
 */
using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Protocols;

/// <summary>
/// The logout request class.
/// </summary>
public class LogoutRequest : RequestAbstractType
{
	// Public
	#region Public methods

	/// <summary>
	/// Check if the XML is a logout request element.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	/// <returns>True if the XML is an element, otherwise false.</returns>
	public static bool IsValid(XmlElement xmlElement)
	{
		return xmlElement.IsElement("LogoutRequest", "urn:oasis:names:tc:SAML:2.0:protocol");
	}
	#endregion

	#region Public properties

	/// <summary>
	/// Gets or sets the reason.
	/// </summary>
	public string? Reason { get; set; }

	/// <summary>
	/// Gets or sets the NotOnOrAfter.
	/// </summary>
	public DateTime? NotOnOrAfter { get; set; }

	/// <summary>
	/// Gets or sets the base identifier for identifying the principal.
	/// </summary>
	public BaseID? BaseID { get; set; }

	/// <summary>
	/// Gets or sets the name identifier for identifying the principal.
	/// </summary>
	public NameID? NameID { get; set; }

	/// <summary>
	/// Gets or sets the encrypted identifier for identifying the principal.
	/// </summary>
	public EncryptedID? EncryptedID { get; set; }

	/// <summary>
	/// Gets or sets the session indexes.
	/// </summary>
	public IList<SessionIndex> SessionIndexes { get; set; } = [];
	#endregion

	// Internal
	#region Internal methods

	/// <summary>
	/// Constructs a logout request.
	/// </summary>
	public LogoutRequest()
		: base()
	{
	}

	/// <summary>
	/// Constructs a logout request from XML.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public LogoutRequest(XmlElement xmlElement)
		: base(xmlElement)
	{
		if (!IsValid(xmlElement))
		{
			throw new SamlSerializationException("The XML is not a LogoutRequest.");
		}

		Reason = xmlElement.GetStringAttribute("Reason");
		NotOnOrAfter = xmlElement.GetDateTimeAttribute("NotOnOrAfter");

		// Each identifier child overwrites its property, so the last one of a kind wins, while
		// session indexes accumulate. Nothing here checks that only one of the three identifier
		// forms is present.
		foreach (var xmlChildElement in xmlElement.GetChildElements())
		{
			if (BaseID.IsValid(xmlChildElement))
			{
				BaseID = new BaseID(xmlChildElement);
			}
			else if (NameID.IsValid(xmlChildElement))
			{
				NameID = new NameID(xmlChildElement);
			}
			else if (EncryptedID.IsValid(xmlChildElement))
			{
				EncryptedID = new EncryptedID(xmlChildElement);
			}
			else if (SessionIndex.IsValid(xmlChildElement))
			{
				SessionIndexes.Add(new SessionIndex(xmlChildElement));
			}
		}
	}

	/// <summary>
	/// Checks whether the current date/time is within the time period specified by the request.
	/// </summary>
	/// <returns>True if the current date/time is valid, otherwise false.</returns>
	public bool IsWithinTimePeriod()
	{
		// default(TimeSpan) is zero, so this overload allows no clock skew.
		return IsWithinTimePeriod(default);
	}

	/// <summary>
	/// Checks whether the current date/time is within the time period specified by the request.
	/// </summary>
	/// <param name="clockSkew">The maximum clock skew between identity provider and service provider allowed when validating.</param>
	/// <returns>True if the current date/time is valid, otherwise false.</returns>
	public bool IsWithinTimePeriod(TimeSpan clockSkew)
	{
		var now = DateTime.UtcNow;

		// The request counts as expired once now reaches NotOnOrAfter plus the skew, and equality
		// already counts as expired. Example: with NotOnOrAfter at 12:00:00 and a two-minute skew,
		// 12:01:59 passes and 12:02:00 fails. A request without NotOnOrAfter always passes, and a
		// negative skew shortens the window.
		if (NotOnOrAfter != null && now >= NotOnOrAfter + clockSkew)
		{
			// The debug message records every input to the comparison so a rejected request can be
			// traced. It is written only on the failing path.
			logger.LogDebug($"The current UTC date/time is {now}. The clock skew is {clockSkew}. The NotOnOrAfter date/time is {NotOnOrAfter}. The NotOnOrAfter date/time with skew is {NotOnOrAfter + clockSkew}.");

			return false;
		}

		return true;
	}

	/// <summary>
	/// Create XML from the object.
	/// </summary>
	/// <param name="xmlDocument">The XML document.</param>
	/// <returns>The XML element.</returns>
	public override XmlElement ToXml(XmlDocument xmlDocument)
	{
		var xmlElement = xmlDocument.CreateElement("samlp", "LogoutRequest", "urn:oasis:names:tc:SAML:2.0:protocol");

		base.ToXml(xmlElement);

		xmlElement.SetStringAttribute("Reason", Reason);
		xmlElement.SetDateTimeAttribute("NotOnOrAfter", NotOnOrAfter);

		xmlElement.AddChild(BaseID?.ToXml(xmlDocument));
		xmlElement.AddChild(NameID?.ToXml(xmlDocument));
		xmlElement.AddChild(EncryptedID?.ToXml(xmlDocument));

		// Session indexes are written after the identifiers, in list order.
		foreach (var sessionIndex in SessionIndexes)
		{
			xmlElement.AddChild(sessionIndex.ToXml(xmlDocument));
		}

		return xmlElement;
	}
	#endregion

	/// <summary>
	/// A logger is created for each instance as part of construction, including construction from
	/// XML. Only IsWithinTimePeriod uses it.
	/// </summary>
	private readonly ILogger<LogoutRequest> logger = LogUtility.LoggerFactory.CreateLogger<LogoutRequest>();
}
