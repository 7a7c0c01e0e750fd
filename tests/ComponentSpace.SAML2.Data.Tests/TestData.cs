using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Data;
using ComponentSpace.SAML2.Utility;
using Xunit;

// The library keeps its context, stores, observers and trace source in static members, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Marks a module initializer for the compiler (the attribute is missing from .NET Framework 4.8).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

namespace ComponentSpace.SAML2.Data.Tests
{
	/// <summary>
	/// Plays Mono's web host before any test runs: once System.Web's runtime is used (the context's cache, the trace
	/// listener's folder), Mono reads the configuration (connection string SAML, appSettings) only through the web
	/// configuration, so the application's Web.config (a copy of App.config) is found in its path.
	/// </summary>
	internal static class WebHost
	{
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Initialize()
		{
			AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
			AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
			AppDomain.CurrentDomain.SetData(".appVPath", "/");
		}
	}

	/// <summary>
	/// Shared test data: the test certificates, metadata and a context outside a web request.
	/// </summary>
	internal static class TestData
	{
		public const string CertificatePassword = "password";

		public static string CertificatePath(string fileName)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Certificates", fileName);
		}

		public static X509Certificate2 LoadCertificate(string fileName)
		{
			return new X509Certificate2(CertificatePath(fileName), CertificatePassword);
		}

		/// <summary>
		/// Sets a new context with its own session, whose session ID names the SSO session.
		/// </summary>
		public static SAMLHttpContext NewContext(System.Web.HttpRequestBase request = null)
		{
			SAMLHttpContext context = request == null ? new SAMLHttpContext() : new SAMLHttpContext(request, new SAMLHttpResponse(), new SAMLHttpSessionState());

			SAML.HttpContext = context;
			SessionIDDelegates.SessionIDDelegate = SessionIDDelegates.GetSessionIDFromHttpSessionState;

			return context;
		}

		public static XmlElement ToElement(string xml)
		{
			XmlDocument xmlDocument = new XmlDocument { PreserveWhitespace = true };
			xmlDocument.LoadXml(xml);

			return xmlDocument.DocumentElement;
		}

		public static string CertificateBase64(string fileName)
		{
			return Convert.ToBase64String(LoadCertificate(fileName).Export(X509ContentType.Cert));
		}

		/// <summary>
		/// The metadata of an identity provider with a signing certificate, SSO and SLO endpoints.
		/// </summary>
		public static string IdentityProviderMetadata()
		{
			return
				"<md:EntityDescriptor xmlns:md=\"urn:oasis:names:tc:SAML:2.0:metadata\" xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" entityID=\"https://idp.test\">" +
				"<md:IDPSSODescriptor WantAuthnRequestsSigned=\"true\" protocolSupportEnumeration=\"urn:oasis:names:tc:SAML:2.0:protocol\">" +
				"<md:KeyDescriptor use=\"signing\"><ds:KeyInfo><ds:X509Data><ds:X509Certificate>" + CertificateBase64("idp.cer") + "</ds:X509Certificate></ds:X509Data></ds:KeyInfo></md:KeyDescriptor>" +
				"<md:SingleLogoutService Binding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST\" Location=\"https://idp.test/slo-post\"/>" +
				"<md:SingleLogoutService Binding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect\" Location=\"https://idp.test/slo\" ResponseLocation=\"https://idp.test/slo-response\"/>" +
				"<md:NameIDFormat>urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress</md:NameIDFormat>" +
				"<md:SingleSignOnService Binding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST\" Location=\"https://idp.test/sso-post\"/>" +
				"<md:SingleSignOnService Binding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect\" Location=\"https://idp.test/sso\"/>" +
				"</md:IDPSSODescriptor></md:EntityDescriptor>";
		}
	}
}
