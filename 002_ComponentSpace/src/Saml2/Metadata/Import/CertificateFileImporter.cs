/*
 * Writes an X.509 certificate to a PEM-style text file and returns a Certificate that refers to
 * that file by name. The options supply the directory and a callback that builds the file path.
 * Import first creates the directory, then asks the callback for the path, then writes the base64
 * DER encoding between BEGIN and END CERTIFICATE markers.
 */
using ComponentSpace.Saml2.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ComponentSpace.Saml2.Metadata.Import;

/// <summary>
/// The certificate file importer.
/// </summary>
public class CertificateFileImporter : ICertificateImporter
{
	readonly ILogger<CertificateFileImporter> logger;
	readonly CertificateFileImporterOptions certificateFileImporterOptions;

	/// <summary>
	/// Initializes a new instance of the <see cref="CertificateFileImporter"/> class.
	/// </summary>
	/// <param name="certificateFileImporterOptions">The certificate file importer options.</param>
	/// <param name="loggerFactory">The logger factory.</param>
	public CertificateFileImporter(
		IOptionsMonitor<CertificateFileImporterOptions> certificateFileImporterOptions,
		ILoggerFactory loggerFactory)
	{
		logger = loggerFactory.CreateLogger<CertificateFileImporter>();

		// CurrentValue is read once here, so option changes made after construction are not seen
		// by this instance.
		this.certificateFileImporterOptions = certificateFileImporterOptions.CurrentValue;
	}

	/// <inheritdoc cref="ICertificateImporter.Import(X509Certificate2)"/>
	public Certificate Import(X509Certificate2 x509Certificate)
	{
		Directory.CreateDirectory(certificateFileImporterOptions.DirectoryName);

		var fileName = certificateFileImporterOptions.FileName(x509Certificate, certificateFileImporterOptions.DirectoryName);

		logger.LogDebug("Saving the X.509 certificate to " + fileName + ".");

		var certificateBuilder = new StringBuilder();
		certificateBuilder.AppendLine("-----BEGIN CERTIFICATE-----");
		// InsertLineBreaks wraps the base64 text at 76 characters per line, giving the usual PEM
		// layout.
		certificateBuilder.AppendLine(Convert.ToBase64String(x509Certificate.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks));
		certificateBuilder.AppendLine("-----END CERTIFICATE-----");
		// WriteAllText replaces any existing file at the same path.
		File.WriteAllText(fileName, certificateBuilder.ToString());

		return new Certificate
		{
			FileName = fileName
		};
	}
}
