namespace ComponentSpace.SAML2.Configuration
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Xml;
	using System.Xml.Schema;
	using System.Collections.Generic;
	using ComponentSpace.SAML2.Exceptions;
	using ComponentSpace.SAML2.Utility;

	/// <summary>
	/// Validates against the SAML XML schema.
	/// </summary>
	internal class SchemaValidator
	{
		#region Private Fields...
		/// <summary>
		/// The embedded resource name prefix.
		/// </summary>
		private const string resourceNamePrefix = "ComponentSpace.SAML2.Configuration";

		/// <summary>
		/// The configuration schema file name.
		/// </summary>
		private const string configurationSchemaFileName = "saml-config-schema.xsd";

		/// <summary>
		/// The XML validation warnings.
		/// </summary>
		private IList<XmlSchemaException> warnings = new List<XmlSchemaException>();

		/// <summary>
		/// The XML validation errors.
		/// </summary>
		private IList<XmlSchemaException> errors = new List<XmlSchemaException>();
		#endregion

		/// <summary>
		/// Creates an embedded resource name.
		/// </summary>
		/// <param name="name">The resource name.</param>
		/// <returns>The embedded resource name.</returns>
		private static string CreateResourceName(string name)
		{
			return string.Format("{0}.{1}", resourceNamePrefix, name);
		}

		/// <summary>
		/// Handles an XML XSD validation event. Invoked for each XML XSD validation error and warning that occurs.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="eventArgs">The event arguments.</param>
		private void ValidationEventHandler(object sender, ValidationEventArgs eventArgs)
		{
			switch (eventArgs.Severity)
			{
				case XmlSeverityType.Error:
					Diagnostics.Verbose("A schema validation error occurred in {0} at line {1}, column {2}. {3}", eventArgs.Exception.SourceUri, eventArgs.Exception.LineNumber, eventArgs.Exception.LinePosition, eventArgs.Exception.Message);
					errors.Add(eventArgs.Exception);
					break;

				case XmlSeverityType.Warning:
					Diagnostics.Verbose("A schema validation warning occurred in {0} at line {1}, column {2}. {3}", eventArgs.Exception.SourceUri, eventArgs.Exception.LineNumber, eventArgs.Exception.LinePosition, eventArgs.Exception.Message);
					warnings.Add(eventArgs.Exception);
					break;
			}
		}

		/// <summary>
		/// Validate the configuration against the configuration XSD.
		/// </summary>
		/// <param name="xmlDocument">The configuration as an XML document.</param>
		public void ValidateConfiguration(XmlDocument xmlDocument)
		{
			var readers = new List<XmlReader>();

			try
			{
				// Prepare the schema reader.
				var readerSettings = new XmlReaderSettings();

				readerSettings.DtdProcessing = DtdProcessing.Ignore;
				readerSettings.XmlResolver = null;

				xmlDocument.Schemas.XmlResolver = null;

                var resourceName = CreateResourceName(configurationSchemaFileName);
                var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                var xmlReader = XmlReader.Create(stream, readerSettings);

				readers.Add(xmlReader);

				// Add the schema.
				xmlDocument.Schemas.Add(Constants.Namespace.Configuration, xmlReader);

				// Validate.
				xmlDocument.Validate(ValidationEventHandler);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLSchemaValidationException("An error occurred validating against the configuration XML schema.", exception);
			}
			finally
			{
				// Close the schema readers.
				foreach (XmlReader xmlReader in readers)
				{
					xmlReader.Close();
				}
			}

			if (warnings.Count > 0 || errors.Count > 0)
			{
				throw new SAMLSchemaValidationException("One or more configuration XML schema validation errors occurred.", warnings, errors);
			}
		}
	}
}
