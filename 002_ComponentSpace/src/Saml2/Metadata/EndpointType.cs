/*
 * Holds an endpoint's Binding, Location and ResponseLocation attributes, read from and written
 * onto an element the caller supplies; service subclasses create their own named element, then
 * call ToXml.
 */
using System.Xml;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The SAML metadata EndpointType.
	/// </summary>
	public class EndpointType
	{
		public string Binding { get; set; }
		public string Location { get; set; }
		public string ResponseLocation { get; set; }

		public EndpointType()
		{
		}

		public EndpointType(XmlElement xmlElement)
		{
			Binding = xmlElement.GetStringAttribute("Binding");
			Location = xmlElement.GetStringAttribute("Location");
			ResponseLocation = xmlElement.GetStringAttribute("ResponseLocation");
		}

		/// <summary>
		/// Virtual so subclasses can add attributes after these three.
		/// </summary>
		public virtual void ToXml(XmlElement xmlElement)
		{
			xmlElement.SetStringAttribute("Binding", Binding);
			xmlElement.SetStringAttribute("Location", Location);
			xmlElement.SetStringAttribute("ResponseLocation", ResponseLocation);
		}
	}
}
