/*
 * Central static point for SAML 2.0 names and text conversions. It holds the namespace URIs, the
 * prefixes and the case-exact attribute and element names, and it turns identifiers, date/times,
 * booleans and XML text into the forms the protocol uses. Two settings are static and shared by
 * every caller: the HTTP context set through its property, which outside a web request stands in
 * for the current request's, and the millisecond flag, read on every date/time formatting call. The
 * parsing methods turn any failure into a SAMLSerializationException that carries the offending
 * text, and XML text is loaded through XmlHelper.LoadDocument, so DTDs are refused.
 */
using System.Web;
using System.Xml;
using System.Text;
using System;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2
{
	//////////////////////////////////////////////////////////////////
	/// <summary>
	/// Defines the SAML constants and static methods.
	/// </summary>
	public static class SAML
	{
		/// <summary>
		///	The SAML version.
		/// </summary>
		public const string Version = "2.0";

		/// <summary>
		/// Namespace URIs.
		/// </summary>
		public static class NamespaceURIs
		{
			/// <summary>
			/// SAML assertion namespace URI.
			/// </summary>
			public const string Assertion = "urn:oasis:names:tc:SAML:2.0:assertion";

            /// <summary>
			/// SAML protocol namespace URI.
			/// </summary>
			public const string Protocol = "urn:oasis:names:tc:SAML:2.0:protocol";

			/// <summary>
			/// SAML metadata namespace URI.
			/// </summary>
			public const string Metadata = "urn:oasis:names:tc:SAML:2.0:metadata";
		}

		/// <summary>
		/// Namespace prefixes.
		/// </summary>
		public static class Prefixes
		{
			/// <summary>
			/// Assertion namespace prefix.
			/// </summary>
			public const string SAML = "saml";

			/// <summary>
			/// Protocol namespace prefix.
			/// </summary>
			public const string SAMLP = "samlp";

			/// <summary>
			/// Metadata namespace prefix.
			/// </summary>
			public const string MD = "md";
		}

		//////////////////////////////////////////////////////////////////
		/// <summary>
		/// The XML attribute names.
		/// </summary>
		internal static class AttributeNames
		{
			/// <summary>
			/// Values are exact XML local names, and XML names are case-sensitive. Metadata
			/// attributes such as entityID, cacheDuration and validUntil start lower-case, while
			/// protocol attributes such as Destination and IssueInstant start upper-case, so a
			/// lookup with the wrong case finds nothing.
			/// </summary>
			public const string Action =							"Action";
			public const string Address =							"Address";
			public const string AffiliationOwnerID =				"affiliationOwnerID";
			public const string AllowCreate =						"AllowCreate";
			public const string AssertionConsumerServiceIndex =		"AssertionConsumerServiceIndex";
			public const string AssertionConsumerServiceURL =		"AssertionConsumerServiceURL";
			public const string AttributeConsumingServiceIndex =	"AttributeConsumingServiceIndex";
			public const string AuthnInstant =						"AuthnInstant";
			public const string AuthnRequestsSigned =				"AuthnRequestsSigned";
			public const string Binding =							"Binding";
			public const string CacheDuration =						"cacheDuration";
			public const string Comparison =						"Comparison";
			public const string Consent =							"Consent";
			public const string ContactType =						"contactType";
			public const string Count =								"Count";
			public const string Decision =							"Decision";
			public const string Destination =						"Destination";
			public const string DNSName =							"DNSName";
			public const string EntityID =							"entityID";
			public const string ErrorURL =							"errorURL";
			public const string ForceAuthn =						"ForceAuthn";
			public const string Format =							"Format";
			public const string FriendlyName =						"FriendlyName";
			public const string ID =								"ID";
			public const string Index =								"index";
			public const string InResponseTo =						"InResponseTo";
			public const string IsDefault =							"isDefault";
			public const string IsPassive =							"IsPassive";
			public const string IsRequired =						"isRequired";
			public const string IssueInstant =						"IssueInstant";
			/// <summary>
			/// Unlike its neighbours this value is a prefixed name; the xml prefix is bound to the
			/// XML namespace by definition and never needs declaring.
			/// </summary>
			public const string Language =							"xml:lang";
			public const string Loc =								"Loc";
			public const string Location =							"Location";
			public const string Method =							"Method";
			public const string Name =								"Name";
			public const string NameFormat =						"NameFormat";
			public const string NameQualifier =						"NameQualifier";
			public const string Namespace =							"Namespace";
			public const string NotBefore =							"NotBefore";
			public const string NotOnOrAfter =						"NotOnOrAfter";
			public const string ProtocolBinding =					"ProtocolBinding";
			public const string ProtocolSupportEnumeration =		"protocolSupportEnumeration";
			public const string ProviderID =						"ProviderID";
			public const string ProviderName =						"ProviderName";
			public const string ProxyCount =						"ProxyCount";
			public const string Reason =							"Reason";
			public const string Recipient =							"Recipient";
			public const string Resource =							"Resource";
			public const string ResponseLocation =					"ResponseLocation";
			public const string SessionIndex =						"SessionIndex";
			public const string SessionNotOnOrAfter =				"SessionNotOnOrAfter";
			public const string SPNameQualifier =					"SPNameQualifier";
			public const string SPProvidedID =						"SPProvidedID";
			public const string Use =								"use";
			public const string ValidUntil =						"validUntil";
			public const string Value =								"Value";
			public const string Version =							"Version";
			public const string WantAssertionsSigned =				"WantAssertionsSigned";
			public const string WantAuthnRequestsSigned =			"WantAuthnRequestsSigned";
		}

		//////////////////////////////////////////////////////////////////
		/// <summary>
		/// The XML element names.
		/// </summary>
		internal static class ElementNames
		{
			/// <summary>
			/// Element local names, matched case-sensitively just like the attribute names above.
			/// </summary>
			public const string Action =						"Action";
			public const string AdditionalMetadataLocation =	"AdditionalMetadataLocation";
			public const string Advice =						"Advice";
			public const string AffiliateMember =				"AffiliateMember";
			public const string AffiliationDescriptor =			"AffiliationDescriptor";
			public const string Artifact =						"Artifact";
			public const string ArtifactResolutionService =		"ArtifactResolutionService";
			public const string ArtifactResolve =				"ArtifactResolve";
			public const string ArtifactResponse =				"ArtifactResponse";
			public const string Assertion =						"Assertion";
			public const string AssertionConsumerService =		"AssertionConsumerService";
			public const string AssertionIDRef =				"AssertionIDRef";
			public const string AssertionIDRequest =			"AssertionIDRequest";
			public const string AssertionIDRequestService =		"AssertionIDRequestService";
			public const string AssertionURIRef =				"AssertionURIRef";
			public const string Attribute =						"Attribute";
			public const string AttributeAuthorityDescriptor =	"AttributeAuthorityDescriptor";
			public const string AttributeConsumingService =		"AttributeConsumingService";
			public const string AttributeProfile =				"AttributeProfile";
			public const string AttributeQuery =				"AttributeQuery";
			public const string AttributeService =				"AttributeService";
			public const string AttributeStatement =			"AttributeStatement";
			public const string AttributeValue =				"AttributeValue";
			public const string Audience =						"Audience";
			public const string AudienceRestriction =			"AudienceRestriction";
			public const string AuthenticatingAuthority =		"AuthenticatingAuthority";
			public const string AuthnAuthorityDescriptor =		"AuthnAuthorityDescriptor";
			public const string AuthnContext =					"AuthnContext";
			public const string AuthnContextClassRef =			"AuthnContextClassRef";
			public const string AuthnContextDecl =				"AuthnContextDecl";
			public const string AuthnContextDeclRef =			"AuthnContextDeclRef";
			public const string AuthnQuery =					"AuthnQuery";
			public const string AuthnQueryService =				"AuthnQueryService";
			public const string AuthnRequest =					"AuthnRequest";
			public const string AuthnStatement =				"AuthnStatement";
			public const string AuthzDecisionQuery =			"AuthzDecisionQuery";
			public const string AuthzDecisionStatement =		"AuthzDecisionStatement";
			public const string AuthzService =					"AuthzService";
			public const string BaseID =						"BaseID";
			public const string Company =						"Company";
			public const string Conditions =					"Conditions";
			public const string ContactPerson =					"ContactPerson";
			public const string EmailAddress =					"EmailAddress";
			public const string EncryptedAssertion =			"EncryptedAssertion";
			public const string EncryptedAttribute =			"EncryptedAttribute";
			public const string EncryptedData =					"EncryptedData";
			public const string EncryptedID =					"EncryptedID";
			public const string EncryptedKey =					"EncryptedKey";
			public const string EncryptionMethod =				"EncryptionMethod";
			public const string EntitiesDescriptor =			"EntitiesDescriptor";
			public const string EntityDescriptor =				"EntityDescriptor";
			public const string Evidence =						"Evidence";
			public const string Extensions =					"Extensions";
			public const string GetComplete =					"GetComplete";
			public const string GivenName =						"GivenName";
			public const string IDPEntry =						"IDPEntry";
			public const string IDPList =						"IDPList";
			public const string IDPSSODescriptor =				"IDPSSODescriptor";
			public const string Issuer =						"Issuer";
			public const string KeyDescriptor =					"KeyDescriptor";
			public const string LogoutRequest =					"LogoutRequest";
			public const string LogoutResponse =				"LogoutResponse";
			public const string ManageNameIDRequest =			"ManageNameIDRequest";
			public const string ManageNameIDResponse =			"ManageNameIDResponse";
			public const string ManageNameIDService =			"ManageNameIDService";
			public const string NameID =						"NameID";
			public const string NameIDFormat =					"NameIDFormat";
			public const string NameIDMappingRequest =			"NameIDMappingRequest";
			public const string NameIDMappingResponse =			"NameIDMappingResponse";
			public const string NameIDMappingService =			"NameIDMappingService";
			public const string NameIDPolicy =					"NameIDPolicy";
			public const string NewEncryptedID =				"NewEncryptedID";
			public const string NewID =							"NewID";
			public const string OneTimeUse =					"OneTimeUse";
			public const string Organization =					"Organization";
			public const string OrganizationDisplayName =		"OrganizationDisplayName";
			public const string OrganizationName =				"OrganizationName";
			public const string OrganizationURL =				"OrganizationURL";
			public const string PDPDescriptor =					"PDPDescriptor";
			public const string ProxyRestriction =				"ProxyRestriction";
			public const string RequestedAttribute =			"RequestedAttribute";
			public const string RequestedAuthnContext =			"RequestedAuthnContext";
			public const string RequesterID =					"RequesterID";
			public const string Response =						"Response";
			public const string RoleDescriptor =				"RoleDescriptor";
			public const string Scoping =						"Scoping";
			public const string ServiceDescription =			"ServiceDescription";
			public const string ServiceName =					"ServiceName";
			public const string SessionIndex =					"SessionIndex";
			public const string SingleLogoutService =			"SingleLogoutService";
			public const string SingleSignOnService =			"SingleSignOnService";
			public const string SPSSODescriptor =				"SPSSODescriptor";
			public const string Status =						"Status";
			public const string StatusCode =					"StatusCode";
			public const string StatusDetail =					"StatusDetail";
			public const string StatusMessage =					"StatusMessage";
			public const string Subject =						"Subject";
			public const string SubjectConfirmation =			"SubjectConfirmation";
			public const string SubjectConfirmationData =		"SubjectConfirmationData";
			public const string SubjectLocality =				"SubjectLocality";
			public const string SubjectQuery =					"SubjectQuery";
			/// <summary>
			/// The value is spelled SurName, with a capital N, although the field is Surname; only
			/// the value matters when matching XML.
			/// </summary>
			public const string Surname =						"SurName";
			public const string TelephoneNumber =				"TelephoneNumber";
			public const string Terminate =						"Terminate";
		}

		/// <summary>
		/// The metadata namespace URI.
		/// </summary>
		public const string MetadataNamespaceURI = NamespaceURIs.Metadata;

		/// <summary>
		/// The metadata namespace prefix.
		/// </summary>
		public const string MetadataNamespacePrefix = Prefixes.MD;

		/// <summary>
		/// The XML signature namespace URI.
		/// </summary>
		public const string XMLSignatureNamespaceURI = System.Security.Cryptography.Xml.SignedXml.XmlDsigNamespaceUrl;

		/// <summary>
		/// The current HTTP context.
		/// </summary>
		private static HttpContextBase httpContext;

		/// <summary>
		/// Specifies whether the date/time will have millisecond precision.
		/// </summary>
		private static bool millisecondPrecision;

		/// <summary>
		/// Static constructor.
		/// </summary>
		static SAML()
		{
			// Set here so formatted date/times carry milliseconds unless a caller turns the
			// MillisecondPrecision property off.
			millisecondPrecision = true;
		}

		/// <summary>
		/// Gets or sets the HTTP context.
		/// </summary>
		public static HttpContextBase HttpContext
		{
			get { return httpContext; }

			// The field is static, so an assignment replaces the context for every caller in the
			// application domain, not just the current thread or request.
			set	{ httpContext = value; }
		}

		/// <summary>
		/// Gets the HTTP context: the one set through the HttpContext property, or else the current web request's.
		/// </summary>
		/// <returns>The HTTP context.</returns>
		public static HttpContextBase GetHttpContext()
		{
			if (httpContext != null)
				return httpContext;

			if (System.Web.HttpContext.Current != null)
				return new HttpContextWrapper(System.Web.HttpContext.Current);

			throw new SAMLEnvironmentException("There is no HTTP context. Outside a web request, set SAML.HttpContext to a SAMLHttpContext.");
		}

		/// <summary>
		/// Gets the HTTP session state of the HTTP context.
		/// </summary>
		/// <returns>The HTTP session state.</returns>
		public static HttpSessionStateBase GetHttpSessionState()
		{
			HttpSessionStateBase httpSessionState = GetHttpContext().Session;

			if (httpSessionState == null)
				throw new SAMLEnvironmentException("There is no HTTP session state.");

			return httpSessionState;
		}

		/// <summary>
		/// Converts a URL to an absolute URL. A relative URL (starting with / or ~/) is resolved against
		/// the HTTP request's URL, and with the https scheme if requested. An absolute URL is returned unchanged.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="resolveToHttps">Flag indicating whether a relative URL resolves to https.</param>
		/// <returns>The absolute URL.</returns>
		public static string ToAbsoluteURL(string url, bool resolveToHttps)
		{
			if (string.IsNullOrEmpty(url) || url.Contains("://"))
				return url;

			if (url.StartsWith("~/"))
				url = (HttpRuntime.AppDomainAppVirtualPath ?? "/").TrimEnd('/') + url.Substring(1);

			UriBuilder uriBuilder = new UriBuilder(new Uri(GetHttpContext().Request.Url, url));

			if (resolveToHttps && uriBuilder.Scheme == Uri.UriSchemeHttp)
			{
				uriBuilder.Scheme = Uri.UriSchemeHttps;

				if (uriBuilder.Port == 80)
					uriBuilder.Port = -1;
			}

			return uriBuilder.Uri.AbsoluteUri;
		}

		/// <summary>
		/// Removes the invisible Unicode format characters, such as the left-to-right mark that is copied
		/// along with a certificate thumbprint from the Windows certificate dialog.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns>The text without Unicode format characters.</returns>
		public static string RemoveUnicodeMarkerCharacters(string text)
		{
			if (text == null)
				return null;

			StringBuilder stringBuilder = new StringBuilder(text.Length);

			foreach (char c in text)
			{
				if (char.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.Format)
					stringBuilder.Append(c);
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Indicates whether the SAML message is a request rather than a response.
		/// </summary>
		/// <param name="samlMessage">The SAML message.</param>
		/// <returns><c>true</c> if a request; <c>false</c> if a response.</returns>
		public static bool IsSAMLRequest(XmlElement samlMessage)
		{
			// Every SAML protocol response (Response, LogoutResponse, ArtifactResponse and so on)
			// ends with Response; every other protocol message is a request or query.
			return !samlMessage.LocalName.EndsWith(ElementNames.Response, StringComparison.Ordinal);
		}

		/// <summary>
		/// Converts an XML element to its base64-encoded UTF-8 text.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The base64 string.</returns>
		public static string ToBase64String(XmlElement xmlElement)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(xmlElement.OuterXml));
		}

		/// <summary>
		/// Converts base64-encoded UTF-8 XML text to an XML element.
		/// </summary>
		/// <param name="base64String">The base64 string.</param>
		/// <returns>The XML element.</returns>
		public static XmlElement FromBase64String(string base64String)
		{
			string xmlString = null;

			try
			{
				xmlString = Encoding.UTF8.GetString(Convert.FromBase64String(base64String));
			}
			catch (Exception exception)
			{
				throw new SAMLSerializationException("Failed to convert base64 text: " + base64String, exception);
			}

			return ToXmlElement(xmlString);
		}

		/// <summary>
		/// Creates a unique identifier.
		/// </summary>
		/// <returns>The unique identifier.</returns>
		public static string CreateID()
		{
            // The leading underscore keeps the ID a valid XML name, since an XML ID may not begin
            // with a digit and a GUID often does.
            StringBuilder id = new StringBuilder();
		    id.Append("_");
			// The default GUID format gives 36 characters of hex and hyphens, so IDs look like
			// _3f2504e0-4f89-11d3-9a0c-0305e82c3301, 37 characters in all.
			id.Append(Guid.NewGuid().ToString());

			return id.ToString();
		}

		/// <summary>
		/// Gets or sets a flag indicating whether date/times should have millisecond precision.
		/// </summary>
		public static bool MillisecondPrecision
		{
			get { return millisecondPrecision;	}
			
			// Static and unsynchronized, so a change affects every later ToDateTimeString call
			// made anywhere in the process. Parsing in ToDateTime ignores it.
			set { millisecondPrecision = value;	}
		}

		/// <summary>
		/// Converts a date/time in string format to a DateTime object.
		/// </summary>
		/// <param name="dateTimeString">The date/time string.</param>
		/// <returns>The DateTime object.</returns>
		public static DateTime ToDateTime(string dateTimeString)
		{
			try
			{
				// UTC mode converts any offset in the text to UTC and returns a DateTime whose
				// Kind is Utc, so a time written with +02:00 comes back two hours earlier.
				return XmlConvert.ToDateTime (dateTimeString, XmlDateTimeSerializationMode.Utc);
			}
            catch (Exception exception)
			{
				// Every failure, including null or malformed text, is wrapped, and the message
				// carries the original text.
				throw new SAMLSerializationException("Failed to convert text to date/time: " + dateTimeString, exception);
			}
		}

		/// <summary>
		/// Converts a DateTime object to a date/time string.
		/// </summary>
		/// <param name="dateTime">The DateTime object.</param>
		/// <returns>The date/time string.</returns>
		public static string ToDateTimeString(DateTime dateTime)
		{
			// With the flag off the fraction is forced to zero, so 12:30:45.678 is written as
			// whole seconds, 12:30:45Z; with it on the text ends 12:30:45.678Z.
			int milliseconds = millisecondPrecision ? dateTime.Millisecond : 0;

			// The components are copied unchanged and labelled UTC, with no time-zone conversion,
			// so the output shows the same clock reading the input held. Ticks below a millisecond
			// are always dropped because this constructor takes only whole milliseconds.
			DateTime utcDateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day,
				dateTime.Hour, dateTime.Minute, dateTime.Second, milliseconds, DateTimeKind.Utc);

			// Because the value's Kind is already Utc, UTC mode writes it without shifting and
			// ends it with Z.
			return XmlConvert.ToString(utcDateTime, XmlDateTimeSerializationMode.Utc);
		}

		/// <summary>
		/// Converts the current UTC date/time to a date/time string.
		/// </summary>
		/// <returns>The date/time string.</returns>
		public static string ToDateTimeString()
		{
			// DateTime.UtcNow is already UTC, so relabelling its components in the overload
			// changes nothing but the precision.
			return ToDateTimeString(DateTime.UtcNow);
		}

		/// <summary>
		/// Converts a boolean in string format to a bool.
		/// </summary>
		/// <param name="booleanString">The boolean string.</param>
		/// <returns>The boolean value.</returns>
		public static bool ToBoolean(string booleanString)
		{
			bool result = false;

			// TryParse accepts true and false in any letter case and with surrounding white space,
			// so TRUE gives true. Null simply fails here.
			if (bool.TryParse(booleanString, out result))
			{
				return result;
			}

			// XML Schema booleans may also be written 0 or 1. These comparisons are exact, so " 1"
			// with a space is not matched.
			if (booleanString == "0")
			{
				return false;
			}

			if (booleanString == "1")
			{
				return true;
			}

			// Reached for null and for any other text, such as yes or 2.
			throw new SAMLSerializationException("Failed to convert text to boolean: " + booleanString);
		}

		/// <summary>
		/// Converts XML text to an XML element.
		/// </summary>
		/// <param name="xmlString">The XML text.</param>
		/// <returns>The XML element.</returns>
		public static XmlElement ToXmlElement(string xmlString)
		{
			try
			{
				// Null text, DTDs, malformed XML and empty text all throw from here and are
				// wrapped below.
				XmlDocument document = XmlHelper.LoadDocument(xmlString);

				// The returned element still belongs to the new document, so placing it in another
				// document requires importing it there first.
				return document.DocumentElement;
			}
			catch (Exception exception)
			{
				// The message includes the whole XML text, so it can be as long as the input.
				throw new SAMLSerializationException("Failed to load XML: " + xmlString, exception);
			}
		}
	}
}
