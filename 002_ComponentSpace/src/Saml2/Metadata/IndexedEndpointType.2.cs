#region Using directives

using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using System.Xml;

#endregion

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Class encapsulating the SAML IndexedEndpointType.
	/// </summary>
	public class IndexedEndpointType : EndpointType
	{
		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public IndexedEndpointType()
		{
		}

		/// <summary>
		/// Constructor accepting index and isDefault values.
		/// </summary>
		/// <param name="index">Index value.</param>
		/// <param name="isDefault">Is default value.</param>
		public IndexedEndpointType(int index, bool isDefault)
		{
			this.index = index;
			this.isDefault = isDefault;
		}

		/// <summary>
		/// Constructor accepting attributes.
		/// </summary>
		/// <param name="binding">Binding.</param>
		/// <param name="location">Location.</param>
		/// <param name="responseLocation">Response location.</param>
		/// <param name="index">Index value.</param>
		/// <param name="isDefault">Is default value.</param>
		public IndexedEndpointType(string binding, string location, string responseLocation, int index, bool isDefault) :
			base(binding, location, responseLocation)
		{
			this.index = index;
			this.isDefault = isDefault;
		}

		/// <summary>
		/// XML constructor.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public IndexedEndpointType(XmlElement xmlElement) :
			base(xmlElement)
		{
			// Parse the attributes.
			if (xmlElement.HasAttribute("index"))
			{
				if (!int.TryParse(xmlElement.GetAttribute("index").Trim(), out index))
					throw new SAMLSerializationException("An integer value was expected.");
			}

			if (xmlElement.HasAttribute("isDefault"))
				isDefault = SAML.ToBoolean(xmlElement.GetAttribute("isDefault").Trim());
		}

		#endregion

		#region Properties

		/// <summary>
		/// Get or set the endpoint index value.
		/// </summary>
		public int Index
		{
			get {return index;}
			set {index = value;}
		}

		/// <summary>
		/// Get or set the is default value.
		/// </summary>
		public bool IsDefault
		{
			get {return isDefault;}
			set {isDefault = value;}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Convert to an XML element.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public override void ToXml(XmlElement xmlElement)
		{
			// Convert the base element.
			base.ToXml(xmlElement);

			// Create the attributes.
			xmlElement.SetAttribute("index", index.ToString());
			xmlElement.SetAttribute("isDefault", isDefault ? "true" : "false");
		}

		#endregion

		#region Private Fields
		
		int			index;
		bool		isDefault;
		
		#endregion
	}
}
