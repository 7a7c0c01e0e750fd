using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Schemas
{
	/// <summary>
	/// Validate SAML XML against its schema.
	/// </summary>
	public class SAMLValidator
	{
		private const string resourceNamePrefix = "ComponentSpace.SAML2.Schemas";

		private static readonly IList<string> schemaResourceNames =
			new List<string>
			{
				"xml.xsd",
				"xmldsig-core-schema.xsd",
				"xenc-schema.xsd",
				"xenc-schema-11.xsd",
				"saml-schema-protocol-2.0.xsd",
				"saml-schema-assertion-2.0.xsd",
				"saml-schema-metadata-2.0.xsd"
			};

		private static IList<string> extensionSchemaFileNames = new List<string>();

		private IList<XmlSchemaException> warnings = new List<XmlSchemaException>();
		private IList<XmlSchemaException> errors = new List<XmlSchemaException>();

		private static string CreateResourceName(string name)
		{
			return $"{resourceNamePrefix}.{name}";
		}

		/// <summary>
		/// Is the XML a SAML document?
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns>Boolean indicating whether the XML is a SAML document.</returns>
		private static bool IsSAMLDocument(XmlDocument xmlDocument)
		{
			if (xmlDocument.DocumentElement != null)
			{
				string namespaceURI = xmlDocument.DocumentElement.NamespaceURI;

				if ((namespaceURI == "urn:oasis:names:tc:SAML:2.0:assertion") ||
					(namespaceURI == "urn:oasis:names:tc:SAML:2.0:protocol") ||
					(namespaceURI == "urn:oasis:names:tc:SAML:2.0:metadata"))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Get the list of extension schema file names.
		/// </summary>
		public static IList<string> ExtensionSchemaFileNames
		{
			get
			{
				return extensionSchemaFileNames;
			}
		}

		/// <summary>
		/// Handle the validation event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The XML schema event.</param>
		private void ValidationEventHandler(object sender, ValidationEventArgs e)
		{
			switch (e.Severity)
			{
				case XmlSeverityType.Error:
					this.errors.Add(e.Exception);
					break;

				case XmlSeverityType.Warning:
					this.warnings.Add(e.Exception);
					break;
			}
		}

		/// <summary>
		/// Get the XML schema validation warnings.
		/// </summary>
		public IList<XmlSchemaException> Warnings
		{
			get
			{
				return this.warnings;
			}
		}

		/// <summary>
		/// Get the XML schema validation errors.
		/// </summary>
		public IList<XmlSchemaException> Errors
		{
			get
			{
				return this.errors;
			}
		}

		/// <summary>
		/// Validate the XML text for conformance to SAML schema.
		/// </summary>
		/// <param name="xmlDocument">The XML document</param>
		/// <returns>Bool indicating whether the document is valid. If false, use the Warnings and Errors collections to determine the problem.</returns>
		public bool Validate(XmlDocument xmlDocument)
		{
			warnings.Clear();
			errors.Clear();

			// If this isn't a valid SAML document, the validation fails.
			if (!IsSAMLDocument(xmlDocument))
			{
				return false;
			}

			IList<XmlReader> xmlReaders = new List<XmlReader>();

			try
			{
				// Prevent any unsafe resolution.
				XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
				xmlReaderSettings.DtdProcessing = DtdProcessing.Ignore;
				xmlReaderSettings.XmlResolver = null;

				xmlDocument.Schemas.XmlResolver = null;

				foreach (string schemaResourceName in schemaResourceNames)
				{
					XmlReader xmlReader = XmlReader.Create(
						Assembly.GetExecutingAssembly().GetManifestResourceStream(CreateResourceName(schemaResourceName)),
						xmlReaderSettings);

					xmlReaders.Add(xmlReader);
					xmlDocument.Schemas.Add(null, xmlReader);
				}

				foreach (string fileName in extensionSchemaFileNames)
				{
					XmlReader xmlReader = XmlReader.Create(fileName);

					xmlReaders.Add(xmlReader);
					xmlDocument.Schemas.Add(null, xmlReader);
				}

				xmlDocument.Validate(ValidationEventHandler);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLSchemaValidationException("SAML XML validation failed", exception);
			}
			finally
			{
				foreach (XmlReader xmlReader in xmlReaders)
				{
					xmlReader.Close();
				}
			}

			bool valid = (warnings.Count == 0) && (errors.Count == 0);

			if (!valid && Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose("The XML failed to validate against the SAML XML Schemas.");

				foreach (XmlSchemaException warning in warnings)
				{
					Diagnostics.Verbose(warning.Message);
				}

				foreach (XmlSchemaException error in errors)
				{
					Diagnostics.Verbose(error.Message);
				}
			}

			return valid;
		}

		/// <summary>
		/// Validate the XML text for conformance to SAML schema.
		/// </summary>
		/// <param name="xmlElement">The SAML XML element</param>
		/// <returns>Bool indicating whether the SAML XML element is valid. If false, use the Warnings and Errors collections to determine the problem.</returns>
		public bool Validate(XmlElement xmlElement)
		{
			XmlDocument xmlDocument = xmlElement.OwnerDocument;

			// Create a XML document if the element to be validated isn't the document element.
			if (xmlElement != xmlDocument.DocumentElement)
			{
				xmlDocument = Utility.Xml.CreateDocument();
				xmlDocument.AppendChild(xmlDocument.ImportNode(xmlElement, true));
			}

			return Validate(xmlDocument);
		}
	}
}
