using Newtonsoft.Json;

namespace ComponentSpace.Saml2.Configuration
{
	/// <summary>
	/// Represents a certificate.
	/// </summary>
	public class Certificate : Entity
	{
		/// <summary>
		/// Represents the allowed usages for a certificate.
		/// </summary>
		[Flags]
		public enum CertificateUse
		{
			Encryption = 1,
			Signature = 2,
			Any = Encryption | Signature
		}
		
		private const string defaultUse = "Any";
		private const string defaultStoreName = "My";
		private const string defaultStoreLocation = "LocalMachine";
		
		/// <summary>
		/// The usage i.e. Encryption, Signature or Any.
		/// </summary>
		public string Use { get; set; }

		/// <summary>
		/// The certificate in PEM format.
		/// </summary>
		public string String { get; set; }
		
		/// <summary>
		/// The certificate store file name.
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// The certificate password.
		/// </summary>
		public string Password { get; set; }

		/// <summary>
		/// The system certificate store name.
		/// </summary>
		public string StoreName { get; set; }

		/// <summary>
		/// The system certificate store location.
		/// </summary>
		public string StoreLocation { get; set; }

		/// <summary>
		/// The certificate serial number.
		/// </summary>
		public string SerialNumber { get; set; }

		/// <summary>
		/// The certificate thumbprint.
		/// </summary>
		public string Thumbprint { get; set; }

		/// <summary>
		/// The certificate subject name.
		/// </summary>
		public string SubjectName { get; set; }

		/// <summary>
		/// The certificate key.
		/// </summary>
		public string Key { get; set; }

		/// <summary>
		/// Gets the certificate use as an enum.
		/// </summary>
		/// <returns>The certificate use as an enum.</returns>
		internal CertificateUse GetUse()
		{
			if (!Enum.TryParse<CertificateUse>(Use ?? defaultUse, out CertificateUse certificateUse))
			{
				throw new Exceptions.SamlConfigurationException("The value " + Use + " is not a valid certificate use.");
			}

			return certificateUse;
		}

		/// <summary>
		/// Gets the certificate store name.
		/// </summary>
		/// <returns>The certificate store name.</returns>
		internal string GetStoreName()
		{
			return StoreName ?? defaultStoreName;
		}

		/// <summary>
		/// Gets the certificate store location as an enum.
		/// </summary>
		/// <returns>The certificate store location as an enum.</returns>
		internal System.Security.Cryptography.X509Certificates.StoreLocation GetStoreLocation()
		{
			if (!Enum.TryParse<System.Security.Cryptography.X509Certificates.StoreLocation>(StoreLocation ?? defaultStoreLocation, out System.Security.Cryptography.X509Certificates.StoreLocation storeLocation))
			{
				throw new Exceptions.SamlConfigurationException("The value " + StoreLocation + " is not a valid certificate store location.");
			}

			return storeLocation;
		}
	}
}
