/*
 * Models a SAML Conditions element as a validity window plus a list of condition objects, reads
 * and writes its XML form, and checks the current UTC time against the window. DateTime.MinValue
 * and DateTime.MaxValue act as sentinels for an absent bound: they are the defaults, they are left
 * out of the XML, and the clock-skew check ignores them. Only the AudienceRestriction, OneTimeUse
 * and ProxyRestriction child types are recognised, when reading and when writing alike.
 */
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using System;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// Class encapsulating SAML conditions.
	/// </summary>
	public class Conditions
	{
		/// <summary>
		/// Determines whether the XML element is a well-formed set of conditions.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>
		/// <c>True</c> if the XML element is well-formed, otherwise <c>False</c>.
		/// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals(Elements.Conditions) &&
				xmlElement.NamespaceURI.Equals(Namespaces.ASSERTION);
		}

		#region Private Fields

		/// <summary>
		/// MinValue means no lower bound, and MaxValue below means no upper bound.
		/// </summary>
		private DateTime notBefore = DateTime.MinValue;
		private DateTime notOnOrAfter = DateTime.MaxValue;
		/// <summary>
		/// Entries of any other ICondition type, and null entries, are silently left out by ToXml.
		/// </summary>
		private IList<ICondition> conditions = new List<ICondition>();

		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public Conditions() {}

		/// <summary>
		/// Initialized constructor.
		/// </summary>
		/// <param name="notBefore">The date/time before which the assertion is invalid.</param>
		/// <param name="notOnOrAfter">The date/time on or after which the assertion is invalid.</param>
		public Conditions(DateTime notBefore, DateTime notOnOrAfter)
		{
			this.notBefore = notBefore;
			this.notOnOrAfter = notOnOrAfter;
		}

		/// <summary>
		/// Initialized constructor.
		/// </summary>
		/// <param name="timeSpan">The timespan during which the assertion is valid.</param>
        public Conditions(TimeSpan timeSpan)
        {
            // Use UTC for consistency with external code.
            DateTime dateTime = DateTime.UtcNow;
            // The window is centred on now, so a span of 5 minutes gives a valid period from 5
            // minutes ago until 5 minutes from now, 10 minutes in total.
            notBefore = dateTime.Subtract(timeSpan);
            notOnOrAfter = dateTime.Add(timeSpan);
        }

		/// <summary>
		/// Initialized constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Conditions(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a Conditions.");

			// An absent attribute leaves the sentinel in place, so the bound stays open.
			if (xmlElement.HasAttribute(AttributeNames.NotBefore))
				notBefore = SAML.ToDateTime(xmlElement.GetAttribute(AttributeNames.NotBefore).Trim());

			if (xmlElement.HasAttribute(AttributeNames.NotOnOrAfter))
				notOnOrAfter = SAML.ToDateTime(xmlElement.GetAttribute(AttributeNames.NotOnOrAfter).Trim());

			// Text, comments and unrecognised child elements are dropped; recognised conditions
			// keep their document order.
			foreach(XmlNode xmlNode in xmlElement.ChildNodes)
			{
				if (xmlNode is XmlElement)
				{
					XmlElement xmlCondition = (XmlElement)xmlNode;

					if (AudienceRestriction.IsValid(xmlCondition))
						conditions.Add(new AudienceRestriction(xmlCondition));
					else if (OneTimeUse.IsValid(xmlCondition))
						conditions.Add(new OneTimeUse(xmlCondition));
					else if (ProxyRestriction.IsValid(xmlCondition))
						conditions.Add(new ProxyRestriction(xmlCondition));
				}
			}
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the date/time constraints.
		/// </summary>
		/// <value>
		/// The date/time constraints.
		/// </value>
		public DateTime NotBefore
		{
			get {return notBefore;}
			set {notBefore = value;}
		}

		/// <summary>
		/// Gets or sets the date/time constraints.
		/// </summary>
		/// <value>
		/// The date/time constraints.
		/// </value>
		public DateTime NotOnOrAfter
		{
			get {return notOnOrAfter;}
			set {notOnOrAfter = value;}
		}

		/// <summary>
		/// Gets or sets the condition(s).
		/// </summary>
		/// <value>
		/// The condition(s).
		/// </value>
		public IList<ICondition> ConditionsList
		{
			get {return conditions;}
			set {conditions = value;}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Determines whether the conditions are valid with the current date and time.
		/// </summary>
		/// <returns>
		/// <c>True</c> if the conditions are valid, otherwise <c>False</c>.
		/// </returns>
		public bool IsWithinTimePeriod()
		{
            // Use UTC for consistency with external code.
            DateTime dateTime = DateTime.UtcNow;

			// The valid interval is half-open: notBefore itself is accepted, but notOnOrAfter is
			// already too late. DateTime comparison uses ticks and ignores Kind, so stored bounds
			// are treated as UTC.
			if (dateTime < notBefore)
			{
                Diagnostics.Verbose("The current UTC date/time is {0}. The NotBefore date/time is {1}.", dateTime, notBefore);
				return false;
			}

			if (dateTime >= notOnOrAfter)
			{
                Diagnostics.Verbose("The current UTC date/time is {0}. The NotOnOrAfter date/time is {1}.", dateTime, notOnOrAfter);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Determines whether the conditions are valid with the current date and time,
		/// allowing for clock skew.
		/// </summary>
		/// <param name="clockSkew">The timespan by which the current time can be off from the local system.</param>
		/// <returns>
		/// <c>True</c> if the conditions are valid, otherwise <c>False</c>.
		/// </returns>
		public bool IsWithinTimePeriod(TimeSpan clockSkew)
		{
            // Use UTC for consistency with external code.
            DateTime dateTime = DateTime.UtcNow;

			// The sentinel checks keep the skew arithmetic away from MinValue and MaxValue, where
			// subtracting or adding would fall outside the DateTime range and throw. For example,
			// with notBefore at 10:00, notOnOrAfter at 10:05 and a 2-minute skew, times from 09:58
			// up to but not including 10:07 are accepted.
			if ((notBefore > DateTime.MinValue) && (dateTime < notBefore - clockSkew))
			{
                Diagnostics.Verbose("The current UTC date/time is {0}. The clock skew is {1}. The NotBefore date/time is {2}. The NotBefore date/time with skew is {3}.", dateTime, clockSkew, notBefore, notBefore - clockSkew);
				return false;
			}

			if ((notOnOrAfter < DateTime.MaxValue) && (dateTime >= notOnOrAfter + clockSkew))
			{
                Diagnostics.Verbose("The current UTC date/time is {0}. The clock skew is {1}. The NotOnOrAfter date/time is {2}. The NotOnOrAfter date/time with skew is {3}.", dateTime, clockSkew, notOnOrAfter, notOnOrAfter + clockSkew);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Converts to an XML element.
		/// </summary>
		/// <param name="xmlDocument">The XML document context.</param>
		/// <returns>
		/// The XML element.
		/// </returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(Elements.ASSERTION_PREFIX, Elements.Conditions, Namespaces.ASSERTION);

			// Sentinel bounds are omitted, so a default instance serializes as a bare element and
			// reads back with the same open bounds.
			if (notBefore != DateTime.MinValue)
				xmlElement.SetAttribute(AttributeNames.NotBefore, SAML.ToDateTimeString(notBefore));

			if (notOnOrAfter != DateTime.MaxValue)
				xmlElement.SetAttribute(AttributeNames.NotOnOrAfter, SAML.ToDateTimeString(notOnOrAfter));

			// Each recognised type is cast to call its own ToXml.
			foreach (ICondition condition in conditions)
			{
				if (condition is AudienceRestriction)
					xmlElement.AppendChild(((AudienceRestriction)condition).ToXml(xmlDocument));
				else if (condition is OneTimeUse)
					xmlElement.AppendChild(((OneTimeUse)condition).ToXml(xmlDocument));
				else if (condition is ProxyRestriction)
					xmlElement.AppendChild(((ProxyRestriction)condition).ToXml(xmlDocument));
			}

			return xmlElement;
		}
		#endregion
	}
}
