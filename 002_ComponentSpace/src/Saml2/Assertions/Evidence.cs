namespace ComponentSpace.Saml2.Assertions
{
	using System.Collections.Generic;
	using System.Xml;
	using ComponentSpace.Saml2.Exceptions;
	using ComponentSpace.Saml2.Utility;

	/// <summary>
	/// Evidence class.
	/// </summary>
	public class Evidence
	{
		/// <summary>
		/// Returns a value indicating if the XML element is an Evidence element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement(SamlConst.EVIDENCE_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);
		}

		/// <summary>
		/// Gets or sets the evidence.
		/// </summary>
		public IList<EvidenceListItem> EvidenceList { get; set; } = new List<EvidenceListItem>();

		/// <summary>
		/// Constructor.
		/// </summary>
		public Evidence()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The element from which to load.</param>
		public Evidence(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an Evidence.");

			foreach (var childElement in xmlElement.GetChildElements())
				EvidenceList.Add(new EvidenceListItem(childElement));
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlDocument">The containing document.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement(
				SamlConst.ASSERTION_PREFIX, SamlConst.EVIDENCE_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);

			foreach (var evidenceItem in EvidenceList)
				xmlElement.AddChild(evidenceItem.ToXml(xmlDocument));

			return xmlElement;
		}
	}
}
