using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using ComponentSpace.Saml2.Exceptions;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.Utility
{
	/// <summary>
	/// Validates SAML XML against the SAML XML schemas, which are embedded resources of this assembly.
	/// </summary>
	public class SamlSchemaValidator : ISamlSchemaValidator
	{
		private const string resourceNamePrefix = "ComponentSpace.Saml2.Schemas";

		private static readonly IList<string> schemaResourceNames = new List<string>
		{
			"xml.xsd",
			"xmldsig-core-schema.xsd",
			"xenc-schema.xsd",
			"xenc-schema-11.xsd",
			"saml-schema-protocol-2.0.xsd",
			"saml-schema-assertion-2.0.xsd",
			"saml-schema-metadata-2.0.xsd"
		};

		private static readonly IList<string> samlNamespaceUris = new List<string>
		{
			"urn:oasis:names:tc:SAML:2.0:assertion",
			"urn:oasis:names:tc:SAML:2.0:protocol",
			"urn:oasis:names:tc:SAML:2.0:metadata"
		};

		private readonly ILogger<SamlSchemaValidator> logger;

		/// <summary>
		/// Construct a SAML schema validator.
		/// </summary>
		/// <param name="logger">The logger.</param>
		public SamlSchemaValidator(ILogger<SamlSchemaValidator> logger)
		{
			this.logger = logger;
		}

		/// <summary>
		/// Gets the errors generated while schema validating.
		/// </summary>
		/// <value>
		/// The errors.
		/// </value>
		public IList<string> Errors { get; } = new List<string>();

		/// <summary>
		/// Gets the warnings generated while schema validating.
		/// </summary>
		/// <value>
		/// The warnings.
		/// </value>
		public IList<string> Warnings { get; } = new List<string>();

		/// <summary>
		/// Validate the XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>
		/// True if validated successfully, otherwise false.
		/// </returns>
		public bool Validate(XmlElement xmlElement)
		{
			Errors.Clear();
			Warnings.Clear();

			// Only SAML XML is validated.
			if (!samlNamespaceUris.Contains(xmlElement.NamespaceURI))
			{
				Errors.Add($"The XML element {xmlElement.Name} in the namespace {xmlElement.NamespaceURI} isn't SAML.");

				return false;
			}

			// Validate a copy so the element's own document is left as it is.
			var xmlDocument = XmlExtensions.CreateDocument();
			xmlDocument.AppendChild(xmlDocument.ImportNode(xmlElement, true));

			var xmlReaders = new List<XmlReader>();

			try
			{
				// Prevent any unsafe resolution.
				var xmlReaderSettings = new XmlReaderSettings()
				{
					DtdProcessing = DtdProcessing.Ignore,
					XmlResolver = null
				};

				xmlDocument.Schemas.XmlResolver = null;

				foreach (var schemaResourceName in schemaResourceNames)
				{
					var stream = typeof(SamlSchemaValidator).Assembly.GetManifestResourceStream($"{resourceNamePrefix}.{schemaResourceName}");

					if (stream == null)
					{
						throw new SamlSchemaValidationException($"The XML schema resource {schemaResourceName} couldn't be found.");
					}

					var xmlReader = XmlReader.Create(stream, xmlReaderSettings);

					xmlReaders.Add(xmlReader);
					xmlDocument.Schemas.Add(null, xmlReader);
				}

				xmlDocument.Validate(ValidationEventHandler);
			}
			catch (SamlException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SamlSchemaValidationException($"The XML schema validation failed: {exception.Message}");
			}
			finally
			{
				foreach (var xmlReader in xmlReaders)
				{
					xmlReader.Dispose();
				}
			}

			var valid = Errors.Count == 0 && Warnings.Count == 0;

			if (!valid && logger.IsEnabled(LogLevel.Debug))
			{
				logger.LogDebug("The XML failed to validate against the SAML XML Schemas." + Environment.NewLine +
					string.Join(Environment.NewLine, Errors) + Environment.NewLine + string.Join(Environment.NewLine, Warnings));
			}

			return valid;
		}

		private void ValidationEventHandler(object? sender, ValidationEventArgs e)
		{
			switch (e.Severity)
			{
				case XmlSeverityType.Error:
					Errors.Add(e.Message);
					break;

				case XmlSeverityType.Warning:
					Warnings.Add(e.Message);
					break;
			}
		}
	}
}
