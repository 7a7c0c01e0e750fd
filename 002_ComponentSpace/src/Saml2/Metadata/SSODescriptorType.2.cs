using System.Xml;
using System.Collections.Generic;

using ComponentSpace.SAML2.Utility;
using SAMLConstants = ComponentSpace.SAML2.Protocols.SAMLConstants;

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Common base for roles.
	/// </summary>
	public abstract class SSODescriptorType : RoleDescriptorType
	{
		/// <summary>
		/// Default construcctor.
		/// </summary>
		public SSODescriptorType()
		{
		}

		/// <summary>
		/// Constructor that takes an XML element..
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public SSODescriptorType(XmlElement xmlElement) : base(xmlElement)
		{
			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if(node is XmlElement)
				{
					XmlElement element = (XmlElement)node;

					if(element.NamespaceURI.Equals(SAMLConstants.NAMESPACE_METADATA))
					{
						if(element.LocalName.Equals(SAMLConstants.ELEMENT_ARTIFACT_RESOLUTION_SERVICE))
						{
							artifactResolutionServices.Add(new IndexedEndpointType(element));
						}

						else if(element.LocalName.Equals(SAMLConstants.ELEMENT_SINGLE_LOGOUT_SERVICE))
						{
							singleLogoutServices.Add(new EndpointType(element));
						}

						else if(element.LocalName.Equals(SAMLConstants.ELEMENT_MANAGE_NAMEID_SERVICE))
						{
							manageNameIDServices.Add(new EndpointType(element));
						}

						else if(element.LocalName.Equals(SAMLConstants.ELEMENT_NAMEID_FORMAT))
						{
							nameIDFormats.Add(element.InnerText.Trim());
						}
					}
				}
			}
		}

		#region Public Properties

		/// <summary>
		/// Gets and sets the artifact resolution services.
		/// </summary>
		public IList<IndexedEndpointType> ArtifactResolutionServices
		{
			get {return artifactResolutionServices;}
			set {artifactResolutionServices = value;}
		}

		/// <summary>
		/// Gets and sets the single logout services.
		/// </summary>
		public IList<EndpointType> SingleLogoutServices
		{
			get {return singleLogoutServices;}
			set {singleLogoutServices = value;}
		}
		
		/// <summary>
		/// Gets and sets the manage name ID services.
		/// </summary>
		public IList<EndpointType> ManageNameIDServices
		{
			get {return manageNameIDServices;}
			set {manageNameIDServices = value;}
		}
		
		/// <summary>
		/// Gets and sets the name ID formats.
		/// </summary>
		public IList<string> NameIDFormats
		{
			get {return nameIDFormats;}
			set {nameIDFormats = value;}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Creates an XML element representation of the SSO Descriptor within the context of an XLM element.
		/// </summary>
		/// <param name="xmlElement">The XML element within which a new XML element is created.</param>
		public override void ToXml(XmlElement xmlElement)
		{
			base.ToXml(xmlElement);

			foreach(IndexedEndpointType artifactResolutionService in artifactResolutionServices)
			{
				XmlElement artifactResolutionServiceXmlElement = xmlElement.OwnerDocument.CreateElement(
					SAMLConstants.PREFIX_METADATA,
					SAMLConstants.ELEMENT_ARTIFACT_RESOLUTION_SERVICE,
					SAMLConstants.NAMESPACE_METADATA);

				artifactResolutionService.ToXml(artifactResolutionServiceXmlElement);

				xmlElement.AppendChild(artifactResolutionServiceXmlElement);
			}

			foreach(EndpointType singleLogoutService in singleLogoutServices)
			{
				XmlElement singleLogoutServiceXmlElement = xmlElement.OwnerDocument.CreateElement(
					SAMLConstants.PREFIX_METADATA,
					SAMLConstants.ELEMENT_SINGLE_LOGOUT_SERVICE,
					SAMLConstants.NAMESPACE_METADATA);

				singleLogoutService.ToXml(singleLogoutServiceXmlElement);

				xmlElement.AppendChild(singleLogoutServiceXmlElement);
			}

			foreach(EndpointType manageNameIDService in manageNameIDServices)
			{
				XmlElement manageNameIDServiceXmlElement = xmlElement.OwnerDocument.CreateElement(
					SAMLConstants.PREFIX_METADATA,
					SAMLConstants.ELEMENT_MANAGE_NAMEID_SERVICE,
					SAMLConstants.NAMESPACE_METADATA);

				manageNameIDService.ToXml(manageNameIDServiceXmlElement);

				xmlElement.AppendChild(manageNameIDServiceXmlElement);
			}

			foreach(string nameIDFormat in nameIDFormats)
			{
				if(nameIDFormat != SAMLConstants.NAMEID_FORMAT_UNSPECIFIED)
				{
					XmlElement nameIDFormatXmlElement = xmlElement.OwnerDocument.CreateElement(
						SAMLConstants.PREFIX_METADATA,
						SAMLConstants.ELEMENT_NAMEID_FORMAT,
						SAMLConstants.NAMESPACE_METADATA);

					nameIDFormatXmlElement.AppendChild(xmlElement.OwnerDocument.CreateTextNode(nameIDFormat));
					xmlElement.AppendChild(nameIDFormatXmlElement);
				}
			}
		}
		#endregion

		#region Private Fields
		private IList<IndexedEndpointType> artifactResolutionServices = new List<IndexedEndpointType>();
		private IList<EndpointType> singleLogoutServices  = new List<EndpointType>();
		private IList<EndpointType> manageNameIDServices  = new List<EndpointType>();
		private IList<string> nameIDFormats  = new List<string>();
		#endregion
	}
}
