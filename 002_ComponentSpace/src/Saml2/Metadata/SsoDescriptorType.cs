using ComponentSpace.Saml2.Utility;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata;

/// <summary>
/// The SSO descriptor type.
/// </summary>
public abstract class SsoDescriptorType : RoleDescriptorType
{
	/// <summary>
	/// Gets or sets the artifact resolution services.
	/// </summary>
	/// <value>
	/// The artifact resolution services.
	/// </value>
	public IList<ArtifactResolutionService> ArtifactResolutionServices { get; set; } = [];

	/// <summary>
	/// Gets or sets the single logout services.
	/// </summary>
	/// <value>
	/// The single logout services.
	/// </value>
	public IList<SingleLogoutService> SingleLogoutServices { get; set; } = [];

	/// <summary>
	/// Gets or sets the manage name id services.
	/// </summary>
	/// <value>
	/// The manage name id services.
	/// </value>
	public IList<ManageNameIDService> ManageNameIDServices { get; set; } = [];

	/// <summary>
	/// Gets or sets the name id formats.
	/// </summary>
	/// <value>
	/// The name id formats.
	/// </value>
	public IList<NameIDFormat> NameIDFormats { get; set; } = [];

	/// <summary>
	/// Initializes a new instance of the <see cref="SsoDescriptorType"/> class.
	/// </summary>
	public SsoDescriptorType() :
		base()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SsoDescriptorType"/> class.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public SsoDescriptorType(XmlElement xmlElement) :
		base(xmlElement)
	{
		foreach (var childXmlElement in xmlElement.GetChildElements())
		{
			if (ArtifactResolutionService.IsValid(childXmlElement))
				ArtifactResolutionServices.Add(new ArtifactResolutionService(childXmlElement));
			else if (SingleLogoutService.IsValid(childXmlElement))
				SingleLogoutServices.Add(new SingleLogoutService(childXmlElement));
			else if (ManageNameIDService.IsValid(childXmlElement))
				ManageNameIDServices.Add(new ManageNameIDService(childXmlElement));
			else if (Metadata.NameIDFormat.IsValid(childXmlElement))
				NameIDFormats.Add(new NameIDFormat(childXmlElement));
		}
	}

	/// <summary>
	/// Converts to XML.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public override void ToXml(XmlElement xmlElement)
	{
		base.ToXml(xmlElement);

		foreach (var artifactResolutionService in ArtifactResolutionServices)
			xmlElement.AddChild(artifactResolutionService.ToXml(xmlElement.OwnerDocument));

		foreach (var singleLogoutService in SingleLogoutServices)
			xmlElement.AddChild(singleLogoutService.ToXml(xmlElement.OwnerDocument));

		foreach (var manageNameIDService in ManageNameIDServices)
			xmlElement.AddChild(manageNameIDService.ToXml(xmlElement.OwnerDocument));

		foreach (var nameIDFormat in NameIDFormats)
			xmlElement.AddChild(nameIDFormat.ToXml(xmlElement.OwnerDocument));
	}
}
