using System;
using System.Xml;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.XmlSecurity.Signature;

namespace ComponentSpace.SAML2.Protocols
{
  /// <summary>
  /// Class for SAML status response types.
  /// </summary>
  public class StatusResponseType
  {
    private string id;
    private string inResponseTo;
    private string version;
    private DateTime issueInstant = DateTime.MinValue;
    private string destination;
    private string consent;
    private Issuer issuer;
    private XmlElement signature;
    private Extensions extensions;
    private Status status;

    /// <summary>
    /// Gets the issuer from a status response type XML.
    /// </summary>
    /// <param name="xmlElement">An XML element.</param>
    /// <returns>The issuer.</returns>
    public static Issuer GetIssuer(XmlElement xmlElement)
    {
      return Issuer.GetIssuer(xmlElement);
    }

    /// <summary>
    /// Gets the issuer name from a status response type XML.
    /// </summary>
    /// <param name="xmlElement">An XML element.</param>
    /// <returns>The issuer name.</returns>
    public static string GetIssuerName(XmlElement xmlElement)
    {
      return Issuer.GetIssuerName(xmlElement);
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public StatusResponseType()
    {
      License.Check();

      // Set up the defaults.
      this.id = SAML.CreateID();
      this.version = "2.0";
      this.issueInstant = DateTime.UtcNow;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="xmlElement">The XML used to initialize the class.</param>
    public StatusResponseType(XmlElement xmlElement)
    {
      License.Check();

      // Retrieve the attributes.
      if (xmlElement.HasAttribute("ID"))
        this.id = xmlElement.GetAttribute("ID").Trim();

      if (xmlElement.HasAttribute("InResponseTo"))
        this.inResponseTo = xmlElement.GetAttribute("InResponseTo").Trim();

      if (xmlElement.HasAttribute("Version"))
        this.version = xmlElement.GetAttribute("Version").Trim();

      if (xmlElement.HasAttribute("IssueInstant"))
        this.issueInstant = SAML.ToDateTime(xmlElement.GetAttribute("IssueInstant").Trim());

      if (xmlElement.HasAttribute("Destination"))
        this.destination = xmlElement.GetAttribute("Destination").Trim();

      if (xmlElement.HasAttribute("Consent"))
        this.consent = xmlElement.GetAttribute("Consent").Trim();

      // Retrieve the child elements.
      foreach (XmlNode xmlNode in xmlElement.ChildNodes)
      {
        if (xmlNode is XmlElement)
        {
          XmlElement xmlChildElement = (XmlElement)xmlNode;
          if (Issuer.IsValid(xmlChildElement))
            issuer = new Issuer(xmlChildElement);
          else if (Protocols.Extensions.IsValid(xmlChildElement))
            this.extensions = new Extensions(xmlChildElement);
          else if (Protocols.Status.IsValid(xmlChildElement))
            this.status = new Status(xmlChildElement);
        }
      }

      this.signature = XmlSignature.GetSignatureElement(xmlElement);
    }

    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    public string ID
    {
      get { return id; }
      set { id = value; }
    }

    /// <summary>
    /// Gets or sets the in response to.
    /// </summary>
    public string InResponseTo
    {
      get { return inResponseTo; }
      set { inResponseTo = value; }
    }

    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    public string Version
    {
      get { return version; }
      set { version = value; }
    }

    /// <summary>
    /// Gets or sets the issue instant.
    /// </summary>
    public DateTime IssueInstant
    {
      get { return issueInstant; }
      set { issueInstant = value; }
    }

    /// <summary>
    /// Gets or sets the destination.
    /// </summary>
    public string Destination
    {
      get { return destination; }
      set { destination = value; }
    }

    /// <summary>
    /// Gets or sets the consent.
    /// </summary>
    public string Consent
    {
      get { return consent; }
      set { consent = value; }
    }

    /// <summary>
    /// Gets or sets the issuer.
    /// </summary>
    public Issuer Issuer
    {
      get { return issuer; }
      set { issuer = value; }
    }

    /// <summary>
    /// Gets or sets the signature.
    /// </summary>
    public XmlElement Signature
    {
      get { return signature; }
      set { signature = value; }
    }

    /// <summary>
    /// Gets or sets the extensions.
    /// </summary>
    public Extensions Extensions
    {
      get { return extensions; }
      set { extensions = value; }
    }

    /// <summary>
    /// Gets or sets the status.
    /// </summary>
    public Status Status
    {
      get { return status; }
      set { status = value; }
    }

    /// <summary>
    /// Determine whether the status response is success.
    /// </summary>
    /// <returns>Indicates whether the status response is success.</returns>
    public bool IsSuccess()
    {
      if (status == null || status.StatusCode == null || status.StatusCode.Code == null)
        return false;

      return status.StatusCode.Code == "urn:oasis:names:tc:SAML:2.0:status:Success";
    }

    /// <summary>
    /// Convert to an XML element.
    /// </summary>
    /// <param name="xmlElement">The status response XML element to be initialized.</param>
    public void ToXml(XmlElement xmlElement)
    {
      // Add the attributes.
      if (!String.IsNullOrEmpty(id))
        xmlElement.SetAttribute("ID", id);

      if (!String.IsNullOrEmpty(inResponseTo))
        xmlElement.SetAttribute("InResponseTo", inResponseTo);

      if (!String.IsNullOrEmpty(version))
        xmlElement.SetAttribute("Version", version);

      if (IssueInstant != DateTime.MinValue)
        xmlElement.SetAttribute("IssueInstant", SAML.ToDateTimeString(issueInstant));

      if (!String.IsNullOrEmpty(destination))
        xmlElement.SetAttribute("Destination", destination);

      if (!String.IsNullOrEmpty(consent))
        xmlElement.SetAttribute("Consent", consent);

      // Add the child elements.
      if (issuer != null)
        xmlElement.AppendChild(issuer.ToXml(xmlElement.OwnerDocument));

      if (signature != null)
        xmlElement.AppendChild(xmlElement.OwnerDocument.ImportNode(signature, true));

      if (extensions != null)
        xmlElement.AppendChild(extensions.ToXml(xmlElement.OwnerDocument));

      if (status != null)
        xmlElement.AppendChild(status.ToXml(xmlElement.OwnerDocument));
    }
  }
}
