using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace ComponentSpace.Saml2.Metadata.Import;

/// <summary>
/// Options to control the certificate file importer behaviour.
/// </summary>
public class CertificateFileImporterOptions
{
	/// <summary>
	/// Gets the directory name in which to save the certificates.
	/// </summary>
	public string DirectoryName { get; set; } = "Certificates";

	/// <summary>
	/// Gets or sets a callback method that returns the file name to be used for a certificate.
	/// </summary>
	public Func<X509Certificate2, string, string> FileName { get; set; } = (x509Certificate, directoryName) =>
	{
		var subjectCommonName = Regex.Match(x509Certificate.Subject, "(?<=CN=)[^,]*").Value;
		var fileNameBuilder = new StringBuilder();
		fileNameBuilder.Append(directoryName);
		fileNameBuilder.Append("/");

		// Thumbprint (40 hex characters).
		fileNameBuilder.Append(x509Certificate.Thumbprint);
		fileNameBuilder.Append("-");

		// Replace invalid Windows file characters.
		fileNameBuilder.Append(Regex.Replace(subjectCommonName, @"[^A-Za-z0-9 .]", "-"));
		fileNameBuilder.Append(".cer");

		return fileNameBuilder.ToString();
	};
}
