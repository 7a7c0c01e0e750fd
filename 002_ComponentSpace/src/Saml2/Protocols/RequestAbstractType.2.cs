using System;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.XmlSecurity.Signature;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// The RequestAbstractType is the common base type from which all SAML protocol request messages are derived.
	/// </summary>
	public abstract class RequestAbstractType
	{
		#region Constructors

		/// <summary>
		/// Create a request.
		/// </summary>
		public RequestAbstractType()
		{
			License.Check();

			id = SAML.CreateID();
			version = "2.0";
			issueInstant = DateTime.UtcNow;
		}

		/// <summary>
		/// Create a request from an XML element.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public RequestAbstractType(XmlElement xmlElement)
		{
			License.Check();

			// Get the ID.
			if(xmlElement.HasAttribute("ID"))
				id = xmlElement.GetAttribute("ID").Trim();

			// Get the SAML version.
			if(xmlElement.HasAttribute("Version"))
				version = xmlElement.GetAttribute("Version").Trim();

			// Get the timestamp.
			if(xmlElement.HasAttribute("IssueInstant"))
				this.issueInstant = SAML.ToDateTime(xmlElement.GetAttribute("IssueInstant").Trim());

			// Get the destination.
			if(xmlElement.HasAttribute("Destination"))
				this.destination = xmlElement.GetAttribute("Destination").Trim();

			// Get the consent.
			if(xmlElement.HasAttribute("Consent"))
				this.consent = xmlElement.GetAttribute("Consent").Trim();

			// Get the issuer and extensions.
			foreach(XmlNode xmlNode in xmlElement.ChildNodes)
			{
				if(xmlNode is XmlElement)
				{
					XmlElement childElement = (XmlElement)xmlNode;

					if(Issuer.IsValid(childElement))
						this.issuer = new Issuer(childElement);
					else if(Extensions.IsValid(childElement))
						this.extensions = new Extensions(childElement);
				}
			}

			// Get the signature (if any).
			this.signature = XmlSignature.GetSignatureElement(xmlElement);
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Get or set the identifier.
		/// </summary>
		public string ID
		{
			get{return id;}
			set{id = value;}
		}
		private string id;

		/// <summary>
		/// Get or set the SAML version.
		/// </summary>
		public string Version
		{
			get{return version;}
			set{version = value;}
		}
		private string version;

		/// <summary>
		/// Get or set the issue instant.
		/// </summary>
		public DateTime IssueInstant
		{
			get{return issueInstant;}
			set{issueInstant = value;}
		}
		private DateTime issueInstant = DateTime.MinValue;

		/// <summary>
		/// Get or set the destination.
		/// </summary>
		public string Destination
		{
			get{return destination;}
			set{destination = value;}
		}
		private string destination;

		/// <summary>
		/// Get or set the consent.
		/// </summary>
		public string Consent
		{
			get{return consent;}
			set{consent = value;}
		}
		private string consent;

		/// <summary>
		/// Get or set the issuer.
		/// </summary>
		public Issuer Issuer
		{
			get{return issuer;}
			set{issuer = value;}
		}
		private Issuer issuer;

		/// <summary>
		/// Get or set the signature.
		/// </summary>
		public XmlElement Signature
		{
			get{return signature;}
			set{signature = value;}
		}
		private XmlElement signature;

		/// <summary>
		/// Get or set the extensions.
		/// </summary>
		public Extensions Extensions
		{
			get{return extensions;}
			set{extensions = value;}
		}
		private Extensions extensions;

		#endregion

		#region Public static methods

		/// <summary>
		/// Get the SAML issuer from the request, or null if it doesn't contain an issuer.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public static Issuer GetIssuer(XmlElement xmlElement)
		{
			return Issuer.GetIssuer(xmlElement);
		}

		/// <summary>
		/// Get the SAML issuer name from the request, or null if it doesn't contain an issuer name.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public static string GetIssuerName(XmlElement xmlElement)
		{
			return Issuer.GetIssuerName(xmlElement);
		}

		#endregion

		/// <summary>
		/// Serialize the request to the given XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public virtual void ToXml(XmlElement xmlElement)
		{
			if(!string.IsNullOrEmpty(id))
				xmlElement.SetAttribute("ID", id);

			if(!string.IsNullOrEmpty(version))
				xmlElement.SetAttribute("Version", version);

			if(IssueInstant != DateTime.MinValue)
				xmlElement.SetAttribute("IssueInstant", SAML.ToDateTimeString(issueInstant));

			if(!string.IsNullOrEmpty(destination))
				xmlElement.SetAttribute("Destination", destination);

			if(!string.IsNullOrEmpty(consent))
				xmlElement.SetAttribute("Consent", consent);

			// Include the issuer.
			if(issuer != null)
				xmlElement.AppendChild(issuer.ToXml(xmlElement.OwnerDocument));

			// Include the signature.
			if(signature != null)
				xmlElement.AppendChild(xmlElement.OwnerDocument.ImportNode(signature, true));

			// Include any extensions.
			if(extensions != null)
				xmlElement.AppendChild(extensions.ToXml(xmlElement.OwnerDocument));
		}
	}
}
