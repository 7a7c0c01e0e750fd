namespace ComponentSpace.Saml2.Assertions
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using ComponentSpace.Saml2.Exceptions;
	using ComponentSpace.Saml2.Utility;
	using Microsoft.Extensions.Logging;

	/// <summary>
	/// Conditions class.
	/// </summary>
	public class Conditions
	{
		/// <summary>
		/// Returns a value indicating if the XML element is a Conditions element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement(SamlConst.CONDITIONS_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);
		}

		/// <summary>
		/// Gets or sets the conditions.
		/// <para/>
		/// SAML specified conditions are AudienceRestriction, OneTimeUse and ProxyRestriction.
		/// <para/>
		/// Profiles may define other conditions.
		/// </summary>
		public IList<ICondition> ConditionList { get; set; } = new List<ICondition>();

		/// <summary>
		/// Get or sets the optional NotBefore attribute that specifies the earliest
		/// time instant at which the assertion is valid.
		/// </summary>
		public DateTime? NotBefore { get; set; }

		/// <summary>
		/// Get or set the optional NotOnOrAfter attribute that specifies the time
		/// instant at which the assertion has expired.
		/// </summary>
		public DateTime? NotOnOrAfter { get; set; }

		/// <summary>
		/// Logger.
		/// </summary>
		private readonly ILogger<Conditions> logger = LogUtility.LoggerFactory.CreateLogger<Conditions>();

		/// <summary>
		/// Constructor.
		/// </summary>
		public Conditions()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="timeSpan">The time span over which the condition is in effect.</param>
		public Conditions(TimeSpan timeSpan)
		{
			var utcNow = DateTime.UtcNow;

			NotBefore = utcNow.Subtract(timeSpan);
			NotOnOrAfter = utcNow.Add(timeSpan);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The element from which to load.</param>
		public Conditions(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not a Conditions.");

			NotBefore = xmlElement.GetDateTimeAttribute(SamlConst.NOT_BEFORE_IDENTIFIER);
			NotOnOrAfter = xmlElement.GetDateTimeAttribute(SamlConst.NOT_ON_OR_AFTER_IDENTIFIER);

			foreach (var childElement in xmlElement.GetChildElements())
			{
				if (AudienceRestriction.IsValid(childElement))
					ConditionList.Add(new AudienceRestriction(childElement));
				else if (OneTimeUse.IsValid(childElement))
					ConditionList.Add(new OneTimeUse(childElement));
				else if (ProxyRestriction.IsValid(childElement))
					ConditionList.Add(new ProxyRestriction(childElement));
			}
		}

		/// <summary>
		/// Gets the audience restrictions.
		/// </summary>
		/// <returns>The audience restrictions.</returns>
		public IList<AudienceRestriction> GetAudienceRestrictions()
		{
			var audienceRestrictions = new List<AudienceRestriction>();

			if (ConditionList != null)
			{
				foreach (var condition in ConditionList)
				{
					if (condition is AudienceRestriction)
						audienceRestrictions.Add((AudienceRestriction)condition);
				}
			}

			return audienceRestrictions;
		}

		/// <summary>
		/// Gets the one-time uses.
		/// </summary>
		/// <returns>The one-time uses.</returns>
		public IList<OneTimeUse> GetOneTimeUses()
		{
			var oneTimeUses = new List<OneTimeUse>();

			if (ConditionList != null)
			{
				foreach (var condition in ConditionList)
				{
					if (condition is OneTimeUse)
						oneTimeUses.Add((OneTimeUse)condition);
				}
			}

			return oneTimeUses;
		}

		/// <summary>
		/// Gets the proxy restrictions.
		/// </summary>
		/// <returns>The proxy restrictions.</returns>
		public IList<ProxyRestriction> GetProxyRestrictions()
		{
			var proxyRestrictions = new List<ProxyRestriction>();

			if (ConditionList != null)
			{
				foreach (var condition in ConditionList)
				{
					if (condition is ProxyRestriction)
						proxyRestrictions.Add((ProxyRestriction)condition);
				}
			}

			return proxyRestrictions;
		}

		/// <summary>
		/// Is the current time within the specified time period.
		/// </summary>
		/// <returns>true, if within the time period; otherwise, false.</returns>
		public bool IsWithinTimePeriod()
		{
			return IsWithinTimePeriod(new TimeSpan());
		}

		/// <summary>
		/// Is the current time within the specified time period plus the clock skew.
		/// </summary>
		/// <returns>true, if within the time period plus the clock skew; otherwise, false.</returns>
		public bool IsWithinTimePeriod(TimeSpan clockSkew)
		{
			var utcNow = DateTime.UtcNow;

			if (NotBefore != null && utcNow < NotBefore - clockSkew)
			{
				logger.LogDebug($"The current UTC date/time is {utcNow}. The clock skew is {clockSkew}. The NotBefore date/time is {NotBefore}. The NotBefore date/time with skew is {NotBefore - clockSkew}.");

				return false;
			}

			if (NotOnOrAfter != null && utcNow >= NotOnOrAfter + clockSkew)
			{
				logger.LogDebug($"The current UTC date/time is {utcNow}. The clock skew is {clockSkew}. The NotOnOrAfter date/time is {NotOnOrAfter}. The NotOnOrAfter date/time with skew is {NotOnOrAfter + clockSkew}.");

				return false;
			}

			return true;
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlDocument">The containing document.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement(
				SamlConst.ASSERTION_PREFIX, SamlConst.CONDITIONS_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);

			xmlElement.SetDateTimeAttribute(SamlConst.NOT_BEFORE_IDENTIFIER, NotBefore);
			xmlElement.SetDateTimeAttribute(SamlConst.NOT_ON_OR_AFTER_IDENTIFIER, NotOnOrAfter);

			foreach (var condition in ConditionList)
			{
				if (condition is AudienceRestriction)
					xmlElement.AddChild(((AudienceRestriction)condition).ToXml(xmlDocument));
				else if (condition is OneTimeUse)
					xmlElement.AddChild(((OneTimeUse)condition).ToXml(xmlDocument));
				else if (condition is ProxyRestriction)
					xmlElement.AddChild(((ProxyRestriction)condition).ToXml(xmlDocument));
			}

			return xmlElement;
		}
	}
}
