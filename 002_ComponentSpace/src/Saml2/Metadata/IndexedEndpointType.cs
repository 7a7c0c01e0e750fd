/*
 * Adds optional index and isDefault values to the inherited endpoint attributes, reading and
 * writing all five on the same element.
 */
using System;
using System.Xml;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The SAML metadata IndexedEndpointType.
	/// </summary>
	public class IndexedEndpointType : EndpointType
	{
		#region Properties

		public int? Index { get; set; }
		public bool? IsDefault { get; set; }
		
		#endregion

		public IndexedEndpointType()
		{
		}

		/// <summary>
		/// Base constructor reads the three endpoint attributes first.
		/// </summary>
		public IndexedEndpointType(XmlElement xmlElement) : base(xmlElement)
		{
			Index = xmlElement.GetIntegerAttribute("index");
			IsDefault = xmlElement.GetBooleanAttribute("isDefault");
		}

		public override void ToXml(XmlElement xmlElement)
		{
			// Base attributes are written first, then these two.
			base.ToXml(xmlElement);

			xmlElement.SetIntegerAttribute("index", Index);
			xmlElement.SetBooleanAttribute("isDefault", IsDefault);
		}
		}
}
