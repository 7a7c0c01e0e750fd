using System;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Defines a SAML 2.0 metadata endpoint.
	/// </summary>
	public class EndpointType
	{
		private string binding;
		private string location;
		private string responseLocation;

		/// <summary>
		/// Initializes a new instance of the EndpointType class.
		/// </summary>
		public EndpointType()
		{
		}

		/// <summary>
		/// Initializes a new instance of the EndpointType class.
		/// </summary>
		/// <param name="binding">
		/// The binding.
		/// </param>
		/// <param name="location">
		/// The endpoint location.
		/// </param>
		/// <param name="responseLocation">
		/// The response endpoint location.
		/// </param>
		public EndpointType(string binding, string location, string responseLocation)
		{
			this.binding = binding;
			this.location = location;
			this.responseLocation = responseLocation;
		}

		/// <summary>
		/// Initializes a new instance of the EndpointType class.
		/// </summary>
		/// <param name="xmlElement">
		/// The XmlElement containing an endpoint.
		/// </param>
		public EndpointType(XmlElement xmlElement)
		{
			if (xmlElement.HasAttribute("Binding"))
				binding = xmlElement.GetAttribute("Binding").Trim();

			if (xmlElement.HasAttribute("Location"))
				location = xmlElement.GetAttribute("Location").Trim();

			if (xmlElement.HasAttribute("ResponseLocation"))
				responseLocation = xmlElement.GetAttribute("ResponseLocation").Trim();
		}

		/// <summary>
		/// Gets or sets the binding.
		/// </summary>
		public string Binding
		{
			get { return binding; }
			set { binding = value; }
		}

		/// <summary>
		/// Gets or sets the endpoint location.
		/// </summary>
		public string Location
		{
			get { return location; }
			set { location = value; }
		}

		/// <summary>
		/// Gets or sets the response endpoint location.
		/// </summary>
		public string ResponseLocation
		{
			get { return responseLocation; }
			set { responseLocation = value; }
		}

		/// <summary>
		/// Create an XmlElement representing the endpoint.
		/// </summary>
		/// <param name="xmlElement">
		/// The XmlElement to build.
		/// </param>
		public virtual void ToXml(XmlElement xmlElement)
		{
			if (!string.IsNullOrEmpty(binding))
				xmlElement.SetAttribute("Binding", binding);

			if (!string.IsNullOrEmpty(location))
				xmlElement.SetAttribute("Location", location);

			if (!string.IsNullOrEmpty(responseLocation))
				xmlElement.SetAttribute("ResponseLocation", responseLocation);
		}
	}
}
