using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// Represents a certificate configuration.
	/// </summary>
	public class CertificateConfiguration : Entity
	{
		private const string defaultStoreName = "My";

		private void CheckCertificateConfiguration()
		{
			int certificateConfigurationCount = 0;

			if (!String.IsNullOrEmpty(String))
			{
				certificateConfigurationCount++;
			}

			if (!String.IsNullOrEmpty(Key))
			{
				certificateConfigurationCount++;
			}

			if (!String.IsNullOrEmpty(FileName))
			{
				certificateConfigurationCount++;
			}

			if (!String.IsNullOrEmpty(SerialNumber))
			{
				certificateConfigurationCount++;
			}

			if (!String.IsNullOrEmpty(Thumbprint))
			{
				certificateConfigurationCount++;
			}

			if (!String.IsNullOrEmpty(SubjectName))
			{
				certificateConfigurationCount++;
			}

			if (certificateConfigurationCount > 1)
			{
				throw new SAMLConfigurationException("Only a single certificate should be specified.");
			}
		}

		private CertificateUse GetUse(string certificateUse)
		{
			try
			{
				return (CertificateUse) Enum.Parse(typeof(CertificateUse), certificateUse);
			}
			catch (Exception exception)
			{
				throw new SAMLConfigurationException("The value " + certificateUse + " is not a valid certificate use.", exception);
			}
		}

		private StoreLocation GetStoreLocation(string storeLocation)
		{
			try
			{
				return (StoreLocation) Enum.Parse(typeof(StoreLocation), storeLocation);
			}
			catch (Exception exception)
			{
				throw new SAMLConfigurationException("The value " + storeLocation + " is not a valid certificate store location.", exception);
			}
		}

		/// <summary>
		/// The certificate use.
		/// </summary>
		public CertificateUse Use { get; set; } = CertificateUse.Any;

		/// <summary>
		/// The certificate store location.
		/// </summary>
		public StoreLocation StoreLocation { get; set; } = StoreLocation.LocalMachine;

		/// <summary>
		/// The name of the certificate store.
		/// </summary>
		public string StoreName { get; set; } = defaultStoreName;

		/// <summary>
		/// Constructs a certificate configuration.
		/// </summary>
		public CertificateConfiguration()
		{
		}
		
		/// <summary>
		/// Constructs a certificate configuration from an Xml element.
		/// </summary>
		/// <param name="xmlElement">The Xml element.</param>
		public CertificateConfiguration(XmlElement xmlElement)
		{
			string certificateUse = Xml.GetOptionalAttribute(xmlElement, "Use");

			if (!String.IsNullOrEmpty(certificateUse))
			{
				Use = GetUse(certificateUse);
			}
			
			this.String = Xml.GetOptionalAttribute(xmlElement, "String");
			this.Key = Xml.GetOptionalAttribute(xmlElement, "Key");
			this.FileName = Xml.GetOptionalAttribute(xmlElement, "FileName");
			this.Password = Xml.GetOptionalAttribute(xmlElement, "Password");

			string storeLocation = Xml.GetOptionalAttribute(xmlElement, "StoreLocation");
			
			if (!String.IsNullOrEmpty(storeLocation))
			{
				this.StoreLocation = GetStoreLocation(storeLocation);
			}
			
			this.StoreName = Xml.GetOptionalAttribute(xmlElement, "StoreName", defaultStoreName);
			this.SerialNumber = SAML.RemoveUnicodeMarkerCharacters(Xml.GetOptionalAttribute(xmlElement, "SerialNumber"));
			this.Thumbprint = SAML.RemoveUnicodeMarkerCharacters(Xml.GetOptionalAttribute(xmlElement, "Thumbprint"));
			this.SubjectName = SAML.RemoveUnicodeMarkerCharacters(Xml.GetOptionalAttribute(xmlElement, "SubjectName"));
			
			CheckCertificateConfiguration();
		}

		/// <summary>
		/// A string containing a base64-encoded PKCS#12 certificate file.
		/// </summary>
		public string String { get; set; }

		/// <summary>
		/// The certificate key.
		/// </summary>
		public string Key { get; set; }

		/// <summary>
		/// A local PKCS#12 certificate file name.
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// If required, the password for the PKCS#12 certificate file.
		/// </summary>
		public string Password { get; set; }

		/// <summary>
		/// The serial number of a certificate in the certificate store.
		/// </summary>
		public string SerialNumber { get; set; }

		/// <summary>
		/// The thumbprint (SHA-1 hash) of a certificate in the certificate store.
		/// </summary>
		public string Thumbprint { get; set; }

		/// <summary>
		/// The subject name of a certificate in the certificate store.
		/// </summary>
		public string SubjectName { get; set; }

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlElement">The Xml element.</param>
		public void ToXml(XmlElement xmlElement)
		{
			if (Use != CertificateUse.Any)
			{
				xmlElement.SetAttribute("Use", Use.ToString());
			}
			
			if (!String.IsNullOrEmpty(String))
			{
				xmlElement.SetAttribute("String", String);
			}

			if (!String.IsNullOrEmpty(Key))
			{
				xmlElement.SetAttribute("Key", Key);
			}

			if (!String.IsNullOrEmpty(FileName))
			{
				xmlElement.SetAttribute("FileName", FileName);
			}
			
			if (!String.IsNullOrEmpty(Password))
			{
				xmlElement.SetAttribute("Password", Password);
			}
			
			if (StoreLocation != StoreLocation.LocalMachine)
			{
				xmlElement.SetAttribute("StoreLocation", StoreLocation.ToString());
			}
			
			if (StoreName != defaultStoreName)
			{
				xmlElement.SetAttribute("StoreName", StoreName.ToString());
			}
			
			if (!String.IsNullOrEmpty(SerialNumber))
			{
				xmlElement.SetAttribute("SerialNumber", SerialNumber);
			}

			if (!String.IsNullOrEmpty(Thumbprint))
			{
				xmlElement.SetAttribute("Thumbprint", Thumbprint);
			}
			
			if (!String.IsNullOrEmpty(SubjectName))
			{
				xmlElement.SetAttribute("SubjectName", SubjectName);
			}
		}
		
		/// <summary>
		/// Specifies a certificate's use.
		/// </summary>
		[Flags]
		public enum CertificateUse
		{
			/// <summary>
			/// Use the certificate for encryption.
			/// </summary>
			Encryption	= 0x0001,

			/// <summary>
			/// Use the certificate for signing.
			/// </summary>
			Signature	= 0x0002,

			/// <summary>
			/// Use the certificate for encryption or signing.
			/// </summary>
			Any			= 0x0003
		}
	}
}
