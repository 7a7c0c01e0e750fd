namespace ComponentSpace.SAML.Bindings
{
	/// <summary>
	/// Class providing utility functions for working with SOAP.
	/// </summary>
	internal class SOAP
	{
		/// <summary>
		/// SOAP prefixes.
		/// </summary>
		public class Prefixes
		{
			/// <summary>
			/// SOAP v1.1 prefix.
			/// </summary>
			public const string SOAPv11 = "SOAP-ENV";

			/// <summary>
			/// SOAP v1.2 prefix.
			/// </summary>
			public const string SOAPv12 = "env";
		}

		/// <summary>
		/// SOAP namespace URIs.
		/// </summary>
		public class NamespaceURIs
		{
			/// <summary>
			/// SOAP v1.1 namespace URI.
			/// </summary>
			public const string SOAPv11 = "http://schemas.xmlsoap.org/soap/envelope/";

			/// <summary>
			/// SOAP v1.2 namespace URI.
			/// </summary>
			public const string SOAPv12 = "http://www.w3.org/2003/05/soap-envelope";
		}

		/// <summary>
		/// SOAP element names.
		/// </summary>
		internal class ElementNames
		{
			/// <summary>
			/// Envelope element name.
			/// </summary>
			public const string Envelope = "Envelope";

			/// <summary>
			/// Body element name.
			/// </summary>
			public const string Body = "Body";
		}
	}
}
