using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Utility
{
	/// <summary>
	/// Interface for SAML schema validators.
	/// </summary>
	public interface ISamlSchemaValidator
	{
		/// <summary>
		/// Gets the errors generated while schema validating.
		/// </summary>
		/// <value>
		/// The errors.
		/// </value>
		IList<string> Errors { get; }

		/// <summary>
		/// Gets the warnings generated while schema validating.
		/// </summary>
		/// <value>
		/// The warnings.
		/// </value>
		IList<string> Warnings { get; }

		/// <summary>
		/// Validate the XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>
		/// True if validated successfully, otherwise false.
		/// </returns>
		bool Validate(XmlElement xmlElement);
	}
}
