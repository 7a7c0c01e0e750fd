/*
 * Returns a Certificate holding the certificate's DER encoding as one unbroken base64 string,
 * without any markers or line breaks, and writes nothing to disk.
 */
using ComponentSpace.Saml2.Configuration;
using System;
using System.Security.Cryptography.X509Certificates;

namespace ComponentSpace.Saml2.Metadata.Import;

/// <summary>
/// The certificate string importer.
/// </summary>
public class CertificateStringImporter : ICertificateImporter
{
	/// <inheritdoc cref="ICertificateImporter.Import(X509Certificate2)"/>
	public Certificate Import(X509Certificate2 x509Certificate)
	{
		return new Certificate
		{
			String = Convert.ToBase64String(x509Certificate.Export(X509ContentType.Cert))
		};
	}
}
