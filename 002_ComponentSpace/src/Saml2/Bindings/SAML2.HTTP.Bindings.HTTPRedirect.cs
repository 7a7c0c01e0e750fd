using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.XmlSecurity.Signature;
using ComponentSpace.SAML2.Utility;
using System.Web;

namespace ComponentSpace.SAML2.Bindings
{
	/// <summary>
	/// Implements HTTP Redirect bindings.
	/// </summary>
	public static class HTTPRedirectBinding
	{
		/// <summary>
		/// Query string names.
		/// </summary>
		private static class QueryNames
		{
			public const string SAMLRequest = "SAMLRequest";
			public const string SAMLResponse = "SAMLResponse";
			public const string RelayState = "RelayState";
			public const string SigAlg = "SigAlg";			
			public const string Signature = "Signature";
		}

		/// <summary>
		/// The HTTP method of the HTTP Redirect binding.
		/// </summary>
		public const string HttpGetMethod = "GET";

		/// <summary>
		/// Buffer size used for deflate.
		/// </summary>
		private const int bufferSize = 1024;

		/// <summary>
		/// Class constructor.
		/// </summary>
		static HTTPRedirectBinding()
		{
			// Make sure the signature description overrides are added.
			SignatureDescriptions.AddAlgorithms();
		}

		/// <summary>
		/// Get the hash algorithm.
		/// </summary>
		/// <param name="key">The signature key.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <returns>The hash algorithm.</returns>
		private static HashAlgorithm GetHashAlgorithm(AsymmetricAlgorithm key, string signatureAlgorithm)
		{
			// Use a default if the algorithm isn't specified.
			if (string.IsNullOrEmpty(signatureAlgorithm))
			{
				if (key is DSACryptoServiceProvider)
				{
					signatureAlgorithm = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
				}
				else if (key is RSACryptoServiceProvider)
				{
					signatureAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
				}
				else
				{
					throw new SAMLSignatureException(string.Format("The key type {0} is not supported.", key.GetType().FullName));
				}
			}

			// Define the signature algorithm.
			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose(string.Format("Signature algorithm: {0}", signatureAlgorithm));
			}

			switch (signatureAlgorithm)
			{
				case "http://www.w3.org/2000/09/xmldsig#dsa-sha1":
					return null;

				case "http://www.w3.org/2000/09/xmldsig#rsa-sha1":
				case "http://www.w3.org/2007/05/xmldsig-more#sha1-rsa-MGF1":
				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha1":
					return new SHA1CryptoServiceProvider();

				case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256":
				case "http://www.w3.org/2007/05/xmldsig-more#sha256-rsa-MGF1":
				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256":
					return new SHA256CryptoServiceProvider();

				case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384":
				case "http://www.w3.org/2007/05/xmldsig-more#sha384-rsa-MGF1":
				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha384":
					return new SHA384CryptoServiceProvider();

				case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512":
				case "http://www.w3.org/2007/05/xmldsig-more#sha512-rsa-MGF1":
				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha512":
					return new SHA512CryptoServiceProvider();

				default:
					throw new SAMLSignatureException(string.Format("The signature algorithm {0} is not supported.", signatureAlgorithm));
			}
		}

		/// <summary>
		/// Get the hash algorithm name.
		/// </summary>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <returns>The hash algorithm name.</returns>
		private static HashAlgorithmName GetHashAlgorithmName(string signatureAlgorithm)
		{
			// Use a default if the algorithm isn't specified.
			if (string.IsNullOrEmpty(signatureAlgorithm))
			{
				return HashAlgorithmName.SHA256;
			}

			// Define the signature algorithm.
			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose(string.Format("Signature algorithm: {0}", signatureAlgorithm));
			}

			switch (signatureAlgorithm)
			{
				case "http://www.w3.org/2000/09/xmldsig#dsa-sha1":
					return HashAlgorithmName.SHA1;

				case "http://www.w3.org/2000/09/xmldsig#rsa-sha1":
				case "http://www.w3.org/2007/05/xmldsig-more#sha1-rsa-MGF1":
				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha1":
					return HashAlgorithmName.SHA1;

				case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256":
				case "http://www.w3.org/2007/05/xmldsig-more#sha256-rsa-MGF1":
				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256":
					return HashAlgorithmName.SHA256;

				case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384":
				case "http://www.w3.org/2007/05/xmldsig-more#sha384-rsa-MGF1":
				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha384":
					return HashAlgorithmName.SHA384;

				case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512":
				case "http://www.w3.org/2007/05/xmldsig-more#sha512-rsa-MGF1":
				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha512":
					return HashAlgorithmName.SHA512;
				
				default:
					throw new SAMLSignatureException(string.Format("The signature algorithm {0} is not supported.", signatureAlgorithm));
			}
		}

		/// <summary>
		/// Get the RSA signature padding.
		/// </summary>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <returns>The RSA signature padding.</returns>
		private static RSASignaturePadding GetRSASignaturePadding(string signatureAlgorithm)
		{
			switch (signatureAlgorithm)
			{
				case "http://www.w3.org/2000/09/xmldsig#rsa-sha1":
				case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256":
				case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384":
				case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512":
					return RSASignaturePadding.Pkcs1;

				case "http://www.w3.org/2007/05/xmldsig-more#sha1-rsa-MGF1":
				case "http://www.w3.org/2007/05/xmldsig-more#sha256-rsa-MGF1":
				case "http://www.w3.org/2007/05/xmldsig-more#sha384-rsa-MGF1":
				case "http://www.w3.org/2007/05/xmldsig-more#sha512-rsa-MGF1":
					return RSASignaturePadding.Pss;
				
				default:
					throw new SAMLSignatureException(string.Format("The signature algorithm {0} is not supported.", signatureAlgorithm));
			}
		}

		/// <summary>
		/// Generate the signature.
		/// </summary>
		/// <param name="key">The signature key.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="dataToSign">The data to sign.</param>
		/// <returns>The generated signature.</returns>
		private static byte[] GenerateSignature(AsymmetricAlgorithm key, string signatureAlgorithm, byte []dataToSign)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose("Generating signature.");
					Diagnostics.Verbose("Data to sign:", dataToSign);
				}

				byte []signature = null;

				if (key is RSA)
				{
					signature = ((RSA)key).SignData(dataToSign, GetHashAlgorithmName(signatureAlgorithm), GetRSASignaturePadding(signatureAlgorithm));
				}
				else if (key is DSACryptoServiceProvider)
				{
					// Currently only SHA1 is supported with this DSA key.
					signature = ((DSACryptoServiceProvider)key).SignData(dataToSign);
				}
				else if (key is RSACryptoServiceProvider)
				{
					signature = ((RSACryptoServiceProvider)key).SignData(dataToSign, GetHashAlgorithm(key, signatureAlgorithm));
				}

				if (key is ECDsa)
				{
					signature = ((ECDsa)key).SignData(dataToSign, GetHashAlgorithmName(signatureAlgorithm));
				}

				if (signature == null)
				{
					throw new SAMLSignatureException("The key type is not supported: " + key.GetType().FullName);
				}

				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose("Signature:", signature);
				}

				return signature;
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLSignatureException("Failed to generate signature", e);
			}
		}

		/// <summary>
		/// Verify the signature.
		/// </summary>
		/// <param name="key">The signature key.</param>
		/// <param name="signedData">The bytes signed.</param>
		/// <param name="signature">The signature.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <returns>Whether the signature verified.</returns>
		private static bool VerifySignature(AsymmetricAlgorithm key, byte[] signedData, byte[] signature, string signatureAlgorithm)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose("Verifying signature.");
					Diagnostics.Verbose("Signed data:", signedData);
					Diagnostics.Verbose("Signature:", signature);
				}

				bool? verified = null;

				if (key is RSA)
				{
					GetHashAlgorithmName(signatureAlgorithm);
					verified = ((RSA)key).VerifyData(signedData, signature, GetHashAlgorithmName(signatureAlgorithm), GetRSASignaturePadding(signatureAlgorithm));
				}
				else if (key is DSACryptoServiceProvider)
				{
					// Currently only SHA1 is supported with this DSA key.
					verified = ((DSACryptoServiceProvider)key).VerifyData(signedData, signature);
				}
				else if (key is RSACryptoServiceProvider)
				{
					verified = ((RSACryptoServiceProvider)key).VerifyData(signedData, GetHashAlgorithm(key, signatureAlgorithm), signature);
				}

				if (key is ECDsa)
				{
					verified = ((ECDsa)key).VerifyData(signedData, signature, GetHashAlgorithmName(signatureAlgorithm));
				}

				if (!verified.HasValue)
				{
					throw new SAMLSignatureException("The key type is not supported: " + key.GetType().FullName);
				}

				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose("Signature verified: " + verified.ToString());
				}

				return verified.Value;
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLSignatureException("Failed to verify signature", e);
			}
		}

		/// <summary>
		/// Encode the SAML message.
		/// </summary>
		/// <param name="samlMessage">The SAML message.</param>
		/// <returns>The encoded SAML message.</returns>
		private static string EncodeMessage(XmlElement samlMessage)
		{
			string message = samlMessage.OuterXml;

			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose("Encoding SAML message: " + message);
			}

			try
			{
				byte []messageBytes = Encoding.UTF8.GetBytes(message);

				using (MemoryStream memoryStream = new MemoryStream())
				{
					DeflateStream deflateStream = new DeflateStream(memoryStream, CompressionMode.Compress);

					deflateStream.Write(messageBytes, 0, messageBytes.Length);
					deflateStream.Close();

					string encodedMessage = Convert.ToBase64String(memoryStream.ToArray());

					if (Diagnostics.VerboseEnabled)
					{
						Diagnostics.Verbose("Encoded SAML message: " + encodedMessage);
					}

					return encodedMessage;
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to encode the SAML message using deflate.", e);
			}
		}

		/// <summary>
		/// Decode the SAML message.
		/// </summary>
		/// <param name="encodedMessage">The encoded SAML message.</param>
		/// <returns>The SAML message.</returns>
		private static XmlElement DecodeMessage(string encodedMessage)
		{
			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose("Decoding SAML message: " + encodedMessage);
			}

			byte []messageBytes = null;

			try
			{
				// Convert the encoded message from base 64.
				messageBytes = Convert.FromBase64String(encodedMessage);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to convert HTTP redirect encoded message from base 64 encoded string.", e);
			}

			try
			{
				// Inflate the message.
				byte[] buffer = new byte[bufferSize];

				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (MemoryStream memoryStream2 = new MemoryStream(messageBytes))
					{
						using (DeflateStream deflateStream = new DeflateStream(memoryStream2, CompressionMode.Decompress))
						{
							while (true)
							{
								int bytesRead;

								bytesRead = deflateStream.Read(buffer, 0, buffer.Length);

								if (bytesRead == 0)
								{
									break;
								}

								memoryStream.Write(buffer, 0, bytesRead);
							}
						}
						
						byte []inflatedMessageBytes = memoryStream.ToArray();

						// Convert from UTF8.
						string inflatedMessage = Encoding.UTF8.GetString(inflatedMessageBytes);

						if (Diagnostics.VerboseEnabled)
						{
							Diagnostics.Verbose("Decoded SAML message: " + inflatedMessage);
						}

						return Utility.Xml.LoadDocument(inflatedMessage).DocumentElement;
					}
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to decode the SAML message using deflate.", e);
			}
		}

		/// <summary>
		/// Check the signature algorithm.
		/// </summary>
		/// <param name="key">The signature key.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		private static void CheckSignatureAlgorithm(AsymmetricAlgorithm key, string signatureAlgorithm)
		{
			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose("Signature algorithm: " + signatureAlgorithm);
			}

			if (string.IsNullOrEmpty(signatureAlgorithm))
			{
				throw new SAMLBindingException("The signature algorithm is missing");
			}

			switch (signatureAlgorithm)
			{
				case "http://www.w3.org/2000/09/xmldsig#dsa-sha1":
					if (!(key is DSACryptoServiceProvider))
					{
						throw new SAMLBindingException("The key type does not match the signature algorithm");
					}

					break;

				case "http://www.w3.org/2000/09/xmldsig#rsa-sha1":
				case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256":
				case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384":
				case "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512":
				case "http://www.w3.org/2007/05/xmldsig-more#sha1-rsa-MGF1":
				case "http://www.w3.org/2007/05/xmldsig-more#sha256-rsa-MGF1":
				case "http://www.w3.org/2007/05/xmldsig-more#sha384-rsa-MGF1":
				case "http://www.w3.org/2007/05/xmldsig-more#sha512-rsa-MGF1":
					if (!(key is RSA))
					{
						throw new SAMLBindingException("The key type does not match the signature algorithm");
					}

					break;

				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha1":
				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256":
				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha384":
				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha512":
					if (!(key is ECDsa))
					{
						throw new SAMLBindingException("The key type does not match the signature algorithm");
					}

					break;

				default:
					throw new SAMLBindingException(string.Format("The signature algorithm {0} is not supported.", signatureAlgorithm));
			}
		}

		/// <summary>
		/// Check the signature.
		/// </summary>
		/// <param name="redirectURL">The HTTP redirect URL.</param>
		/// <param name="encodedSignature">The encoded signature.</param>
		/// <param name="messageQueryName">The query string parameter name (SAMLRequest or SAMLResponse) of the message.</param>
		/// <param name="key">The signature key.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		private static void CheckSignature(string redirectURL, string encodedSignature, string messageQueryName, AsymmetricAlgorithm key, string signatureAlgorithm)
		{
			Diagnostics.Verbose("Checking HTTP redirect signature.");

			byte[] signature = null;

			try
			{
				// Convert the encoded signature from base 64.
				signature = Convert.FromBase64String(encodedSignature);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to convert HTTP redirect signature from base 64 encoded string.", e);
			}

			// Extract the query string parameters from the redirect URL.
			NameValueCollection queryStringCollection = SAMLHTTP.ParseQueryString(redirectURL, false);

			// Construct the query string to sign.
			NameValueCollection queryStringToSign = new NameValueCollection();
			queryStringToSign.Add(messageQueryName, queryStringCollection[messageQueryName]);

			if (queryStringCollection[QueryNames.RelayState] != null)
			{
				queryStringToSign.Add(QueryNames.RelayState, queryStringCollection[QueryNames.RelayState]);
			}

			queryStringToSign.Add(QueryNames.SigAlg, queryStringCollection[QueryNames.SigAlg]);

			string queryStringToVerify = SAMLHTTP.CreateQueryString(queryStringToSign, false);

			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose("Signed data: " + queryStringToVerify);
			}

			// Convert to bytes.
			byte[] signedData = Encoding.UTF8.GetBytes(queryStringToVerify);

			// Verify the signature.
			if (!VerifySignature(key, signedData, signature, signatureAlgorithm))
			{
				throw new SAMLSignatureException("Failed to verify signature on HTTP redirect message.");
			}

			Diagnostics.Verbose("HTTP redirect signature verified.");
		}

		/// <summary>
		/// Create the query string.
		/// </summary>
		/// <param name="messageQueryName">The query string name, e.g. SAMLRequest SAMLResponse.</param>
		/// <param name="samlMessage">The SAML message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="key">The optional signing key.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <returns>The query string.</returns>
		private static NameValueCollection CreateQueryString(string messageQueryName, XmlElement samlMessage, string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
		{
			Diagnostics.Verbose("Creating HTTP redirect query string.");

			// Create the query string.
			NameValueCollection queryString = new NameValueCollection();

			queryString.Add(messageQueryName, EncodeMessage(samlMessage));

			if (!string.IsNullOrEmpty(relayState))
			{
				queryString.Add(QueryNames.RelayState, relayState);
			}

			// Sign? 
			if (key != null)
			{
				// Default the signature algorithm?
				if (string.IsNullOrEmpty(signatureAlgorithm))
				{
					if (key is DSA)
					{
						signatureAlgorithm = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
					}
					else if (key is RSA)
					{
						// Use the best algorithm. PKCS#1 is the preferred RSA signature padding method.
						signatureAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
					}
					else if (key is ECDsa)
					{
						// Use the best algorithm.
						signatureAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256";
					}
					else
					{
						throw new SAMLSignatureException(string.Format("The key type {0} is not supported.", key.GetType().FullName));
					}
				}

				// Add the signature algorithm.
				queryString.Add(QueryNames.SigAlg, signatureAlgorithm);

				// Generate the signature on the query string.
				string dataToSign = SAMLHTTP.CreateQueryString(queryString);
				byte[] signature = GenerateSignature(key, signatureAlgorithm, Encoding.UTF8.GetBytes(dataToSign));

				// Encode the signature ready for transport.
				queryString.Add(QueryNames.Signature, Convert.ToBase64String(signature));
			}

			return queryString;
		}
		
		/// <summary>
		/// Parse the SAML message encoding part of the redirect URL.
		/// </summary>
		/// <param name="redirectURL">The encoded redirect URL.</param>
		/// <param name="messageQueryName">The query string name, e.g. SAMLRequest, SAMLResponse.</param>
		/// <param name="samlMessage">The decoded SAML message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		private static void ParseQueryString(string redirectURL, string messageQueryName, out XmlElement samlMessage,
			out string relayState, out string signatureAlgorithm, out string signature)
		{
			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose(string.Format("Parsing HTTP redirect URL: {0}", redirectURL));
			}

			// Extract the query string parameters from the redirect URL.
			NameValueCollection queryString = SAMLHTTP.ParseQueryString(redirectURL);

			// Get the message part.
			string encodedMessage = queryString[messageQueryName];

			if (string.IsNullOrEmpty(encodedMessage))
			{
				throw new SAMLBindingException("The query string is missing " + messageQueryName);
			}

			samlMessage = DecodeMessage(encodedMessage);

			// Relay state is optional.
			relayState = queryString[QueryNames.RelayState];

			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose(string.Format("Relay state: {0}", relayState));
			}

			// The signature algorithm is optional.
			signatureAlgorithm = queryString[QueryNames.SigAlg];

			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose(string.Format("Signature algorithm: {0}", signatureAlgorithm));
			}

			// The signature is optional.
			signature = queryString[QueryNames.Signature];

			if (Diagnostics.VerboseEnabled)
			{
				Diagnostics.Verbose(string.Format("Signature: {0}", signature));
			}
		}

		/// <summary>
		/// Create the HTTP redirect request URL.
		/// </summary>
		/// <param name="baseURL">The destination URL.</param>
		/// <param name="samlMessage">The SAML Request message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="key">The optional signing key.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <returns>The redirect URL.</returns>
		public static string CreateRequestRedirectURL(string baseURL, XmlElement samlMessage, string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
		{
			try
			{
				// Create the query string.
				NameValueCollection queryString = CreateQueryString("SAMLRequest", samlMessage, relayState, key, signatureAlgorithm);

				// Create the redirect URL.
				string redirectURL = SAMLHTTP.CreateURL(baseURL, queryString);

				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose("Redirect URL: " + redirectURL);
				}

				return redirectURL;
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to create HTTP Redirect URL.", e);
			}
		}

		/// <summary>
		/// Create the HTTP redirect request URL.
		/// </summary>
		/// <param name="baseURL">The destination URL.</param>
		/// <param name="samlMessage">The SAML Request message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="key">The optional signing key.</param>
		/// <returns>The redirect URL.</returns>
		public static string CreateRequestRedirectURL(string baseURL, XmlElement samlMessage, string relayState, AsymmetricAlgorithm key)
		{
			return CreateRequestRedirectURL(baseURL, samlMessage, relayState, key, null);
		}

		/// <summary>
		/// Create the HTTP redirect response URL.
		/// </summary>
		/// <param name="baseURL">The destination posting URL.</param>
		/// <param name="samlMessage">The SAML Response message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="key">The optional signing key.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <returns>The redirect URL.</returns>
		public static string CreateResponseRedirectURL(string baseURL, XmlElement samlMessage, string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
		{
			try
			{
				// Create the query string.
				NameValueCollection queryString = CreateQueryString("SAMLResponse", samlMessage, relayState, key, signatureAlgorithm);

				// Create the redirect URL.
				string redirectURL = SAMLHTTP.CreateURL(baseURL, queryString);

				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose("Redirect URL: " + redirectURL);
				}

				return redirectURL;
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to create HTTP Redirect URL.", e);
			}
		}

		/// <summary>
		/// Create the HTTP redirect response URL.
		/// </summary>
		/// <param name="baseURL">The destination posting URL.</param>
		/// <param name="samlMessage">The SAML Response message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="key">The optional signing key.</param>
		/// <returns>The redirect URL.</returns>
		public static string CreateResponseRedirectURL(string baseURL, XmlElement samlMessage, string relayState, AsymmetricAlgorithm key)
		{
			return CreateResponseRedirectURL(baseURL, samlMessage, relayState, key, null); 
		}

		/// <summary>
		/// Get the SAML Request from the HTTP redirect URL.
		/// </summary>
		/// <param name="redirectURL">The encoded redirect URL.</param>
		/// <param name="samlMessage">The SAML Request message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="signed">Whether the message is signed.</param>
		/// <param name="key">The key used to check the signed message. Signature checking is performed if the signature is present and should be checked.</param>
		public static void GetRequestFromRedirectURL(string redirectURL, out XmlElement samlMessage, out string relayState, out bool signed, AsymmetricAlgorithm key)
		{
			try
			{
				string signatureAlgorithm = null;
				string signature = null;

				// Parse all the redirect URL.
				ParseQueryString(redirectURL, QueryNames.SAMLRequest, out samlMessage, out relayState, out signatureAlgorithm, out signature);

				signed = !string.IsNullOrEmpty(signature);

				// Check the signature.
				if (signed && (key != null))
				{
					// Check the binding signature.
					VerifyRequestSignature(redirectURL, signatureAlgorithm, signature, key);
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to get request from HTTP Redirect URL.", e);
			}
		}

		/// <summary>
		/// Get the SAML Response from the HTTP redirect URL.
		/// </summary>
		/// <param name="redirectURL">The encoded redirect URL.</param>
		/// <param name="samlMessage">The SAML Response message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="signed">Whether the message is signed.</param>
		/// <param name="key">The key used to check the signed message. Signature checking is performed if the signature is present and should be checked.</param>
		public static void GetResponseFromRedirectURL(string redirectURL, out XmlElement samlMessage, out string relayState, out bool signed, AsymmetricAlgorithm key)
		{
			try
			{
				string signatureAlgorithm = null;
				string signature = null;

				// Parse all the redirect URL.
				ParseQueryString(redirectURL, QueryNames.SAMLResponse, out samlMessage, out relayState, out signatureAlgorithm, out signature);

				signed = !string.IsNullOrEmpty(signature);

				// Check the signature.
				if (signed && (key != null))
				{
					// Check the binding signature.
					VerifyResponseSignature(redirectURL, signatureAlgorithm, signature, key);
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to get response from HTTP Redirect URL.", e);
			}
		}

		/// <summary>
		/// Get the SAML Message from the HTTP redirect URL.
		/// </summary>
		/// <param name="redirectURL">The encoded redirect URL.</param>
		/// <param name="samlMessage">The SAML message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="isRequest">Whether the message is a request or response.</param>
		/// <param name="signed">Whether the message is signed.</param>
		/// <param name="key">The key used to check the signed message. Signature checking is performed if the signature is present and should be checked.</param>
		public static void GetMessageFromRedirectURL(string redirectURL, out XmlElement samlMessage, out string relayState, out bool isRequest, out bool signed, AsymmetricAlgorithm key)
		{
			NameValueCollection queryString = SAMLHTTP.ParseQueryString(redirectURL);

			if (!string.IsNullOrEmpty(queryString[QueryNames.SAMLRequest]))
			{
				// The message is a request.
				isRequest = true;
				GetRequestFromRedirectURL(redirectURL, out samlMessage, out relayState, out signed, key);
			}
			else if (!string.IsNullOrEmpty(queryString[QueryNames.SAMLResponse]))
			{
				// The message is a response.
				isRequest = false;
				GetResponseFromRedirectURL(redirectURL, out samlMessage, out relayState, out signed, key);
			}
			else
			{
				throw new SAMLBindingException("No SAML message query string parameter in HTTP Redirect");
			}
		}

		/// <summary>
		/// Send a SAML HTTP redirect request.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="baseURL">The destination URL.</param>
		/// <param name="samlMessage">The SAML Request message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="key">The optional signing key.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		public static void SendRequest(HttpResponseBase httpResponse, string baseURL, XmlElement samlMessage, string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(string.Format("Sending request over HTTP Redirect, baseURL={0}, samlMessage={1}, relayState={2}",
						baseURL, samlMessage.OuterXml, relayState));
				}

				string redirectURL = CreateRequestRedirectURL(baseURL, samlMessage, relayState, key, signatureAlgorithm);

				// Perform the redirect.
				SAMLHTTP.Redirect(httpResponse, redirectURL, null);

				Diagnostics.Verbose("Request sent over HTTP Redirect.");
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to send request over HTTP Redirect.", e);
			}
		}

		/// <summary>
		/// Send a SAML HTTP redirect request.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="baseURL">The destination URL.</param>
		/// <param name="samlMessage">The SAML Request message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="key">The optional signing key.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		public static void SendRequest(HttpResponse httpResponse, string baseURL, XmlElement samlMessage, string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(string.Format("Sending request over HTTP Redirect, baseURL={0}, samlMessage={1}, relayState={2}",
						baseURL, samlMessage.OuterXml, relayState));
				}

				string redirectURL = CreateRequestRedirectURL(baseURL, samlMessage, relayState, key, signatureAlgorithm);

				// Perform the redirect.
				SAMLHTTP.Redirect(httpResponse, redirectURL, null);

				Diagnostics.Verbose("Request sent over HTTP Redirect.");
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to send request over HTTP Redirect.", e);
			}
		}

		/// <summary>
		/// Send a SAML HTTP redirect request.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="baseURL">The destination URL.</param>
		/// <param name="samlMessage">The SAML Request message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="key">The optional signing key.</param>
		public static void SendRequest(HttpResponseBase httpResponse, string baseURL, XmlElement samlMessage, string relayState, AsymmetricAlgorithm key)
		{
			SendRequest(httpResponse, baseURL, samlMessage, relayState, key, null);
		}

		/// <summary>
		/// Send a SAML HTTP redirect request.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="baseURL">The destination URL.</param>
		/// <param name="samlMessage">The SAML Request message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="key">The optional signing key.</param>
		public static void SendRequest(HttpResponse httpResponse, string baseURL, XmlElement samlMessage, string relayState, AsymmetricAlgorithm key)
		{
			SendRequest(httpResponse, baseURL, samlMessage, relayState, key, null);
		}

		/// <summary>
		/// Receive a SAML HTTP redirect request.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="samlMessage">The SAML Request message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		public static void ReceiveRequest(HttpRequestBase httpRequest, out XmlElement samlMessage, out string relayState, out string signatureAlgorithm, out string signature)
		{
			try
			{
				Diagnostics.Verbose("Receiving request over HTTP Redirect.");
				Diagnostics.Verbose(httpRequest);

				// Parse all the redirect URL.
				ParseQueryString(httpRequest.RawUrl, QueryNames.SAMLRequest, out samlMessage, out relayState, out signatureAlgorithm, out signature);

				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(string.Format("Received request over HTTP Redirect, samlMessage={0}, relayState={1}, signatureAlgorithm={2}, signature={3}",
						samlMessage.OuterXml, relayState, signatureAlgorithm, signature));
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to receive request over HTTP Redirect.", e);
			}
		}

		/// <summary>
		/// Receive a SAML HTTP redirect request.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="samlMessage">The SAML Request message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		public static void ReceiveRequest(HttpRequest httpRequest, out XmlElement samlMessage, out string relayState, out string signatureAlgorithm, out string signature)
		{
			try
			{
				Diagnostics.Verbose("Receiving request over HTTP Redirect.");
				Diagnostics.Verbose(httpRequest);

				// Parse all the redirect URL.
				ParseQueryString(httpRequest.RawUrl, QueryNames.SAMLRequest, out samlMessage, out relayState, out signatureAlgorithm, out signature);

				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(string.Format("Received request over HTTP Redirect, samlMessage={0}, relayState={1}, signatureAlgorithm={2}, signature={3}",
						samlMessage.OuterXml, relayState, signatureAlgorithm, signature));
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to receive request over HTTP Redirect.", e);
			}
		}

		/// <summary>
		/// Receive a SAML HTTP redirect request.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="samlMessage">The received SAML Request message.</param>
		/// <param name="relayState">The received relay state.</param>
		/// <param name="signed">Whether the message is signed.</param>
		/// <param name="key">The key used to check the signed message. Signature checking is performed if the signature is present and should be checked.</param>
		public static void ReceiveRequest(HttpRequestBase httpRequest, out XmlElement samlMessage, out string relayState, out bool signed, AsymmetricAlgorithm key)
		{
			try
			{
				string signatureAlgorithm = null;
				string signature = null;

				ReceiveRequest(httpRequest, out samlMessage, out relayState, out signatureAlgorithm, out signature);

				signed = !string.IsNullOrEmpty(signature);

				// Check the signature.
				if (signed && (key != null))
				{
					VerifyRequestSignature(httpRequest, signatureAlgorithm, signature, key);
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to receive request over HTTP Redirect.", e);
			}
		}

		/// <summary>
		/// Receive a SAML HTTP redirect request.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="samlMessage">The received SAML Request message.</param>
		/// <param name="relayState">The received relay state.</param>
		/// <param name="signed">Whether the message is signed.</param>
		/// <param name="key">The key used to check the signed message. Signature checking is performed if the signature is present and should be checked.</param>
		public static void ReceiveRequest(HttpRequest httpRequest, out XmlElement samlMessage, out string relayState, out bool signed, AsymmetricAlgorithm key)
		{
			try
			{
				string signatureAlgorithm = null;
				string signature = null;

				ReceiveRequest(httpRequest, out samlMessage, out relayState, out signatureAlgorithm, out signature);

				signed = !string.IsNullOrEmpty(signature);

				// Check the signature.
				if (signed && (key != null))
				{
					VerifyRequestSignature(httpRequest, signatureAlgorithm, signature, key);
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to receive request over HTTP Redirect.", e);
			}
		}

		/// <summary>
		/// Verifies the HTTP redirect request signature.
		/// </summary>
		/// <param name="redirectURL">The URL containing the signed components.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		/// <param name="key">The key used to check the signed message.</param>
		public static void VerifyRequestSignature(string redirectURL, string signatureAlgorithm, string signature, AsymmetricAlgorithm key)
		{
			if (!string.IsNullOrEmpty(signature))
			{
				CheckSignatureAlgorithm(key, signatureAlgorithm);
				CheckSignature(redirectURL, signature, QueryNames.SAMLRequest, key, signatureAlgorithm);
			}
		}

		/// <summary>
		/// Verifies the HTTP redirect request signature.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		/// <param name="key">The key used to check the signed message.</param>
		public static void VerifyRequestSignature(HttpRequestBase httpRequest, string signatureAlgorithm, string signature, AsymmetricAlgorithm key)
		{
			VerifyRequestSignature(httpRequest.RawUrl, signatureAlgorithm, signature, key);
		}

		/// <summary>
		/// Verifies the HTTP redirect request signature.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		/// <param name="key">The key used to check the signed message.</param>
		public static void VerifyRequestSignature(HttpRequest httpRequest, string signatureAlgorithm, string signature, AsymmetricAlgorithm key)
		{
			VerifyRequestSignature(httpRequest.RawUrl, signatureAlgorithm, signature, key);
		}

		/// <summary>
		/// Send a SAML HTTP redirect response.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="baseURL">The destination URL.</param>
		/// <param name="samlMessage">The SAML Response message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="key">The optional signing key.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		public static void SendResponse(HttpResponseBase httpResponse, string baseURL, XmlElement samlMessage, string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(string.Format("Sending response over HTTP Redirect, baseURL={0}, samlMessage={1}, relayState={2}",
						baseURL, samlMessage.OuterXml, relayState));
				}

				string redirectURL = CreateResponseRedirectURL(baseURL, samlMessage, relayState, key, signatureAlgorithm);

				// Perform the redirect.
				SAMLHTTP.Redirect(httpResponse, redirectURL, null);

				Diagnostics.Verbose("Response sent over HTTP Redirect.");
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to send response over HTTP Redirect.", e);
			}
		}

		/// <summary>
		/// Send a SAML HTTP redirect response.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="baseURL">The destination URL.</param>
		/// <param name="samlMessage">The SAML Response message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="key">The optional signing key.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		public static void SendResponse(HttpResponse httpResponse, string baseURL, XmlElement samlMessage, string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
		{
			try
			{
				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(string.Format("Sending response over HTTP Redirect, baseURL={0}, samlMessage={1}, relayState={2}",
						baseURL, samlMessage.OuterXml, relayState));
				}

				string redirectURL = CreateResponseRedirectURL(baseURL, samlMessage, relayState, key, signatureAlgorithm);

				// Perform the redirect.
				SAMLHTTP.Redirect(httpResponse, redirectURL, null);

				Diagnostics.Verbose("Response sent over HTTP Redirect.");
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to send response over HTTP Redirect.", e);
			}
		}

		/// <summary>
		/// Send a SAML HTTP redirect response.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="baseURL">The destination URL.</param>
		/// <param name="samlMessage">The SAML Response message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="key">The optional signing key.</param>
		public static void SendResponse(HttpResponseBase httpResponse, string baseURL, XmlElement samlMessage, string relayState, AsymmetricAlgorithm key)
		{
			SendResponse(httpResponse, baseURL, samlMessage, relayState, key, null);
		}

		/// <summary>
		/// Send a SAML HTTP redirect response.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="baseURL">The destination URL.</param>
		/// <param name="samlMessage">The SAML Response message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="key">The optional signing key.</param>
		public static void SendResponse(HttpResponse httpResponse, string baseURL, XmlElement samlMessage, string relayState, AsymmetricAlgorithm key)
		{
			SendResponse(httpResponse, baseURL, samlMessage, relayState, key, null);
		}

		/// <summary>
		/// Receive a SAML HTTP redirect response.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="samlMessage">The received SAML Response message.</param>
		/// <param name="relayState">The received relay state.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		public static void ReceiveResponse(HttpRequestBase httpRequest, out XmlElement samlMessage, out string relayState, out string signatureAlgorithm, out string signature)
		{
			try
			{
				Diagnostics.Verbose("Receiving response over HTTP Redirect.");
				Diagnostics.Verbose(httpRequest);

				// Parse all the redirect URL.
				ParseQueryString(httpRequest.RawUrl, QueryNames.SAMLResponse, out samlMessage, out relayState, out signatureAlgorithm, out signature);

				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(string.Format("Received response over HTTP Redirect, samlMessage={0}, relayState={1}, signatureAlgorithm={2}, signature={3}",
						samlMessage.OuterXml, relayState, signatureAlgorithm, signature));
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to receive response over HTTP Redirect.", e);
			}
		}

		/// <summary>
		/// Receive a SAML HTTP redirect response.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="samlMessage">The received SAML Response message.</param>
		/// <param name="relayState">The received relay state.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		public static void ReceiveResponse(HttpRequest httpRequest, out XmlElement samlMessage, out string relayState, out string signatureAlgorithm, out string signature)
		{
			try
			{
				Diagnostics.Verbose("Receiving response over HTTP Redirect.");
				Diagnostics.Verbose(httpRequest);

				// Parse all the redirect URL.
				ParseQueryString(httpRequest.RawUrl, QueryNames.SAMLResponse, out samlMessage, out relayState, out signatureAlgorithm, out signature);

				if (Diagnostics.VerboseEnabled)
				{
					Diagnostics.Verbose(string.Format("Received response over HTTP Redirect, samlMessage={0}, relayState={1}, signatureAlgorithm={2}, signature={3}",
						samlMessage.OuterXml, relayState, signatureAlgorithm, signature));
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to receive response over HTTP Redirect.", e);
			}
		}

		/// <summary>
		/// Receive a SAML HTTP redirect response.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="samlMessage">The received SAML Response message.</param>
		/// <param name="relayState">The received relay state.</param>
		/// <param name="signed">Whether the message is signed.</param>
		/// <param name="key">The key used to check the signed message. Signature checking is performed if the signature is present and should be checked.</param>
		public static void ReceiveResponse(HttpRequestBase httpRequest, out XmlElement samlMessage, out string relayState, out bool signed, AsymmetricAlgorithm key)
		{
			try
			{
				string signatureAlgorithm = null;
				string signature = null;

				ReceiveResponse(httpRequest, out samlMessage, out relayState, out signatureAlgorithm, out signature);

				signed = !string.IsNullOrEmpty(signature);

				// Check the signature.
				if (signed && (key != null))
				{
					VerifyResponseSignature(httpRequest, signatureAlgorithm, signature, key);
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to receive response over HTTP Redirect.", e);
			}
		}

		/// <summary>
		/// Receive a SAML HTTP redirect response.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="samlMessage">The received SAML Response message.</param>
		/// <param name="relayState">The received relay state.</param>
		/// <param name="signed">Whether the message is signed.</param>
		/// <param name="key">The key used to check the signed message. Signature checking is performed if the signature is present and should be checked.</param>
		public static void ReceiveResponse(HttpRequest httpRequest, out XmlElement samlMessage, out string relayState, out bool signed, AsymmetricAlgorithm key)
		{
			try
			{
				string signatureAlgorithm = null;
				string signature = null;

				ReceiveResponse(httpRequest, out samlMessage, out relayState, out signatureAlgorithm, out signature);

				signed = !string.IsNullOrEmpty(signature);

				// Check the signature.
				if (signed && (key != null))
				{
					VerifyResponseSignature(httpRequest, signatureAlgorithm, signature, key);
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SAMLBindingException("Failed to receive response over HTTP Redirect.", e);
			}
		}

		/// <summary>
		/// Verifies the HTTP redirect response signature.
		/// </summary>
		/// <param name="redirectURL">The URL containing the signed components.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		/// <param name="key">The key used to check the signed message.</param>
		public static void VerifyResponseSignature(string redirectURL, string signatureAlgorithm, string signature, AsymmetricAlgorithm key)
		{
			if (!string.IsNullOrEmpty(signature))
			{
				CheckSignatureAlgorithm(key, signatureAlgorithm);
				CheckSignature(redirectURL, signature, QueryNames.SAMLResponse, key, signatureAlgorithm);
			}
		}

		/// <summary>
		/// Verifies the HTTP redirect response signature.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		/// <param name="key">The key used to check the signed message.</param>
		public static void VerifyResponseSignature(HttpRequestBase httpRequest, string signatureAlgorithm, string signature, AsymmetricAlgorithm key)
		{
			if (!string.IsNullOrEmpty(signature))
			{
				CheckSignatureAlgorithm(key, signatureAlgorithm);
				CheckSignature(httpRequest.RawUrl, signature, QueryNames.SAMLResponse, key, signatureAlgorithm);
			}
		}

		/// <summary>
		/// Verifies the HTTP redirect response signature.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		/// <param name="key">The key used to check the signed message.</param>
		public static void VerifyResponseSignature(HttpRequest httpRequest, string signatureAlgorithm, string signature, AsymmetricAlgorithm key)
		{
			if (!string.IsNullOrEmpty(signature))
			{
				CheckSignatureAlgorithm(key, signatureAlgorithm);
				CheckSignature(httpRequest.RawUrl, signature, QueryNames.SAMLResponse, key, signatureAlgorithm);
			}
		}

		/// <summary>
		/// Receive a SAML HTTP redirect message.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="samlMessage">The SAML message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		/// <param name="isRequest">Whether the message is a request or response.</param>
		public static void ReceiveMessage(HttpRequestBase httpRequest, out XmlElement samlMessage, out string relayState, out string signatureAlgorithm, out string signature,
			out bool isRequest)
		{
			Diagnostics.Verbose("Determining the HTTP Redirect message type.");

			if (!string.IsNullOrEmpty(SAMLHTTP.GetDecodedQueryStringValue(httpRequest, QueryNames.SAMLRequest)))
			{
				// The message is a request.
				isRequest = true;
				ReceiveRequest(httpRequest, out samlMessage, out relayState, out signatureAlgorithm, out signature);
			}
			else if (!string.IsNullOrEmpty(SAMLHTTP.GetDecodedQueryStringValue(httpRequest, QueryNames.SAMLResponse)))
			{
				// The message is a response.
				isRequest = false;
				ReceiveResponse(httpRequest, out samlMessage, out relayState, out signatureAlgorithm, out signature);
			}
			else
			{
				Diagnostics.Verbose(httpRequest);
				throw new SAMLBindingException("No SAML message query string parameter in HTTP Redirect");
			}
		}

		/// <summary>
		/// Receive a SAML HTTP redirect message.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="samlMessage">The SAML message.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		/// <param name="isRequest">Whether the message is a request or response.</param>
		public static void ReceiveMessage(HttpRequest httpRequest, out XmlElement samlMessage, out string relayState, out string signatureAlgorithm, out string signature,
			out bool isRequest)
		{
			Diagnostics.Verbose("Determining the HTTP Redirect message type.");

			if (!string.IsNullOrEmpty(SAMLHTTP.GetDecodedQueryStringValue(httpRequest, QueryNames.SAMLRequest)))
			{
				// The message is a request.
				isRequest = true;
				ReceiveRequest(httpRequest, out samlMessage, out relayState, out signatureAlgorithm, out signature);
			}
			else if (!string.IsNullOrEmpty(SAMLHTTP.GetDecodedQueryStringValue(httpRequest, QueryNames.SAMLResponse)))
			{
				// The message is a response.
				isRequest = false;
				ReceiveResponse(httpRequest, out samlMessage, out relayState, out signatureAlgorithm, out signature);
			}
			else
			{
				Diagnostics.Verbose(httpRequest);
				throw new SAMLBindingException("No SAML message query string parameter in HTTP Redirect");
			}
		}

		/// <summary>
		/// Receive a SAML HTTP redirect message.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="samlMessage">The received SAML message.</param>
		/// <param name="relayState">The received relay state.</param>
		/// <param name="isRequest">Whether the message is a request or a response.</param>
		/// <param name="signed">Whether the message is signed.</param>
		/// <param name="key">The key used to check the signed message. Signature checking is performed if the signature is present and should be checked.</param>
		public static void ReceiveMessage(HttpRequestBase httpRequest, out XmlElement samlMessage, out string relayState, out bool isRequest, out bool signed, AsymmetricAlgorithm key)
		{
			string signatureAlgorithm = null;
			string signature = null;

			ReceiveMessage(httpRequest, out samlMessage, out relayState, out signatureAlgorithm, out signature, out isRequest);

			signed = !string.IsNullOrEmpty(signature);

			// Check the signature.
			if (signed && (key != null))
			{
				if (isRequest)
				{
					VerifyRequestSignature(httpRequest, signatureAlgorithm, signature, key);
				}
				else
				{
					VerifyResponseSignature(httpRequest, signatureAlgorithm, signature, key);
				}
			}
		}

		/// <summary>
		/// Receive a SAML HTTP redirect message.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="samlMessage">The received SAML message.</param>
		/// <param name="relayState">The received relay state.</param>
		/// <param name="isRequest">Whether the message is a request or a response.</param>
		/// <param name="signed">Whether the message is signed.</param>
		/// <param name="key">The key used to check the signed message. Signature checking is performed if the signature is present and should be checked.</param>
		public static void ReceiveMessage(HttpRequest httpRequest, out XmlElement samlMessage, out string relayState, out bool isRequest, out bool signed, AsymmetricAlgorithm key)
		{
			string signatureAlgorithm = null;
			string signature = null;

			ReceiveMessage(httpRequest, out samlMessage, out relayState, out signatureAlgorithm, out signature, out isRequest);

			signed = !string.IsNullOrEmpty(signature);

			// Check the signature.
			if (signed && (key != null))
			{
				if (isRequest)
				{
					VerifyRequestSignature(httpRequest, signatureAlgorithm, signature, key);
				}
				else
				{
					VerifyResponseSignature(httpRequest, signatureAlgorithm, signature, key);
				}
			}
		}
	}
}
