namespace ComponentSpace.Saml2.Assertions
{
	using System.Xml;
	using ComponentSpace.Saml2.Exceptions;

	/// <summary>
	/// Evidence list item class.
	/// </summary>
	public class EvidenceListItem
	{
		/// <summary>
		/// Returns a value indicating if the XML element is an Evidence list item.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			if (AssertionIDRef.IsValid(xmlElement))
				return true;

			if (AssertionUriRef.IsValid(xmlElement))
				return true;

			if (SamlAssertion.IsValid(xmlElement))
				return true;

			if (EncryptedAssertion.IsValid(xmlElement))
				return true;

			return false;
		}

		/// <summary>
		/// Gets or sets the assertion ID ref.
		/// </summary>
		public AssertionIDRef AssertionIDRef { get; set; }

		/// <summary>
		/// Gets or sets the assertion URI ref.
		/// </summary>
		public AssertionUriRef AssertionUriRef { get; set; }

		/// <summary>
		/// Gets or sets the assertion.
		/// </summary>
		public SamlAssertion SamlAssertion { get; set; }

		/// <summary>
		/// Gets or sets the encrypted assertion.
		/// </summary>
		public EncryptedAssertion EncryptedAssertion { get; set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		public EvidenceListItem()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The element from which to load.</param>
		public EvidenceListItem(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an Evidence list item.");

			if (AssertionIDRef.IsValid(xmlElement))
				AssertionIDRef = new AssertionIDRef(xmlElement);
			else if (AssertionUriRef.IsValid(xmlElement))
				AssertionUriRef = new AssertionUriRef(xmlElement);
			else if (SamlAssertion.IsValid(xmlElement))
				SamlAssertion = new SamlAssertion(xmlElement);
			else if (EncryptedAssertion.IsValid(xmlElement))
				EncryptedAssertion = new EncryptedAssertion(xmlElement);
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlDocument">The containing document.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			if (AssertionIDRef != null)
				return AssertionIDRef.ToXml(xmlDocument);
			else if (AssertionUriRef != null)
				return AssertionUriRef.ToXml(xmlDocument);
			else if (SamlAssertion != null)
				return SamlAssertion.ToXml(xmlDocument);
			else if (EncryptedAssertion != null)
				return EncryptedAssertion.ToXml(xmlDocument);

			return null;
		}
	}
}
