/*
 * Checks the HTTP-Redirect encoding at the byte level. Each URL built by HTTPRedirectBinding is
 * taken apart with regular expressions, URL decoding, base64 and DeflateStream, and signatures are
 * checked or made directly with RSA, so the expected bytes never depend on the library's own
 * reader. The tests cover escaping, telling requests from responses, refused input, the layout of
 * the signed query string and the checks on SigAlg.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using Xunit;

namespace ComponentSpace.SAML2.Bindings.Tests
{
    /// <summary>
    /// HTTP-Redirect: the message deflated and base64-encoded in the URL, and the signature over the query string.
    /// </summary>
    public class RedirectRuleTests
    {
        /// <summary>
        /// When a key is given without an algorithm, SigAlg carries this value, as the signature
        /// layout test asserts.
        /// </summary>
        private const string RsaSha256 = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

        [Fact]
        public void RedirectURL_CarriesTheRawDeflatedMessageWithUppercaseEscapes()
        {
            // The non-ASCII ID shows the XML is deflated from its UTF-8 bytes.
            XmlElement authnRequest = TestData.Message("AuthnRequest", "_é1");
            // The destination already has a query, and the relay state contains a space, an
            // ampersand, an equals sign and é, so each of them must be escaped.
            string url = HTTPRedirectBinding.CreateRequestRedirectURL("https://idp.example.com/sso?tenant=1", authnRequest, "a b&c=é", null);

            // Because the destination already holds a question mark, the parameters are joined
            // with an ampersand after the existing tenant parameter.
            Assert.StartsWith("https://idp.example.com/sso?tenant=1&SAMLRequest=", url);
            // Traced: the space becomes +, & becomes %26, = becomes %3D, and é becomes its UTF-8
            // bytes C3 A9, written %C3%A9.
            Assert.Contains("&RelayState=a+b%26c%3D%C3%A9", url);
            // The pattern finds any percent escape that contains a lowercase hex letter, so a
            // match would mean a lowercase escape such as %2f; every escape must be uppercase.
            Assert.DoesNotMatch("%[0-9A-F]?[a-f]", url);

            // The parameter is base64 of raw DEFLATE (no zlib header) of the UTF-8 XML.
            string encoded = HttpUtility.UrlDecode(Regex.Match(url, "SAMLRequest=([^&]*)").Groups[1].Value);
            // DeflateStream reads raw DEFLATE, so the assertion below passes only when no zlib
            // wrapper was added.
            using (DeflateStream inflate = new DeflateStream(new MemoryStream(Convert.FromBase64String(encoded)), CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(inflate, Encoding.UTF8))
            {
                Assert.Equal(authnRequest.OuterXml, reader.ReadToEnd());
            }

            // With no key nothing is verified, and the URL carries no Signature parameter, so
            // signed comes back false.
            HTTPRedirectBinding.GetMessageFromRedirectURL(url, out XmlElement received, out string relayState, out bool isRequest, out bool signed, null);

            Assert.Equal(authnRequest.OuterXml, received.OuterXml);
            Assert.Equal("a b&c=é", relayState);
            Assert.True(isRequest);
            Assert.False(signed);
        }

        [Fact]
        public void RedirectURL_TellsResponsesFromRequestsAndLeavesAnEmptyRelayStateOut()
        {
            // An empty relay state is passed in, and the test expects it to be left out of the URL
            // entirely.
            string url = HTTPRedirectBinding.CreateResponseRedirectURL("https://sp.example.com/slo", TestData.Message("LogoutResponse"), "", null);

            Assert.DoesNotContain("RelayState", url);

            HTTPRedirectBinding.GetMessageFromRedirectURL(url, out XmlElement received, out string relayState, out bool isRequest, out bool signed, null);

            Assert.Equal("LogoutResponse", received.LocalName);
            // A relay state left out reads back as null, not as an empty string.
            Assert.Null(relayState);
            // The URL carries SAMLResponse rather than SAMLRequest, and that alone makes isRequest
            // false.
            Assert.False(isRequest);
        }

        [Fact]
        public void RedirectURL_MissingOrBrokenMessagesAreRefused()
        {
            // A URL with neither SAMLRequest nor SAMLResponse is refused with a binding exception.
            Assert.Throws<SAMLBindingException>(() => HTTPRedirectBinding.GetMessageFromRedirectURL("https://sp.example.com/slo?RelayState=x",
                out XmlElement message, out string relayState, out bool isRequest, out bool signed, null));

            // A response URL read as a request.
            string responseURL = HTTPRedirectBinding.CreateResponseRedirectURL("https://sp.example.com/slo", TestData.Message("LogoutResponse"), null, null);
            // GetRequestFromRedirectURL accepts only SAMLRequest, so a response URL fails and the
            // message names the missing parameter.
            SAMLBindingException missing = Assert.Throws<SAMLBindingException>(() => HTTPRedirectBinding.GetRequestFromRedirectURL(responseURL,
                out XmlElement message, out string relayState, out bool signed, null));
            Assert.Contains("SAMLRequest", missing.Message);

            // Not base64; base64 of XML that was not deflated.
            Assert.Throws<SAMLBindingException>(() => HTTPRedirectBinding.GetRequestFromRedirectURL("https://idp.example.com/sso?SAMLRequest=%25%25",
                out XmlElement message, out string relayState, out bool signed, null));
            // "%25%25" decodes to "%%", which is not base64. This value is valid base64 of plain
            // XML, so its refusal comes after base64 decoding.
            string notDeflated = HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(TestData.Message("AuthnRequest").OuterXml)));
            Assert.Throws<SAMLBindingException>(() => HTTPRedirectBinding.GetRequestFromRedirectURL("https://idp.example.com/sso?SAMLRequest=" + notDeflated,
                out XmlElement message, out string relayState, out bool signed, null));
        }

        [Fact]
        public void Signature_CoversMessageRelayStateAndSigAlgInThatOrder()
        {
            // Signs with the identity provider key and the default algorithm, and carries relay
            // state r1.
            string url = HTTPRedirectBinding.CreateRequestRedirectURL("https://idp.example.com/sso", TestData.Message("AuthnRequest"), "r1", TestData.IdPKey);

            string query = url.Substring(url.IndexOf('?') + 1);
            // The signed part is everything before the Signature parameter. The binding appends
            // Signature last, so this split leaves exactly the signed text.
            int signatureStart = query.IndexOf("&Signature=", StringComparison.Ordinal);
            string signedQuery = query.Substring(0, signatureStart);
            // The signature is URL-decoded and then base64-decoded into the raw RSA signature
            // bytes.
            byte[] signature = Convert.FromBase64String(HttpUtility.UrlDecode(query.Substring(signatureStart + "&Signature=".Length)));

            // The signed text must be exactly SAMLRequest, then RelayState, then SigAlg, with no
            // other parameters.
            Assert.Matches("^SAMLRequest=[^&]+&RelayState=r1&SigAlg=[^&]+$", signedQuery);
            Assert.Equal(RsaSha256, HttpUtility.UrlDecode(signedQuery.Substring(signedQuery.IndexOf("&SigAlg=", StringComparison.Ordinal) + "&SigAlg=".Length)));
            // Verifies the UTF-8 bytes of the signed text with SHA-256 and PKCS#1 v1.5 padding,
            // the pair that rsa-sha256 names.
            Assert.True(TestData.IdPPublicCertificate.GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes(signedQuery), signature,
                HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        [Fact]
        public void Signature_IsVerifiedOverTheQueryStringAsReceived()
        {
            // Another sender's encoder: lowercase escapes, signed as they stand.
            string unsigned = HTTPRedirectBinding.CreateRequestRedirectURL("https://idp.example.com/sso", TestData.Message("AuthnRequest"), "a/b", null);
            // Lowercases every uppercase escape, such as %2F from "a/b" becoming %2f. SigAlg is
            // then appended with HttpUtility.UrlEncode, whose escapes are also lowercase.
            string signedQuery = Regex.Replace(unsigned.Substring(unsigned.IndexOf('?') + 1), "%[0-9A-F]{2}", match => match.Value.ToLowerInvariant()) +
                "&SigAlg=" + HttpUtility.UrlEncode(RsaSha256);
            // Signs those exact bytes with the identity provider's private key, as another sender
            // would.
            byte[] signature = TestData.IdPCertificate.GetRSAPrivateKey().SignData(Encoding.UTF8.GetBytes(signedQuery), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            string url = "https://idp.example.com/sso?" + signedQuery + "&Signature=" + HttpUtility.UrlEncode(Convert.ToBase64String(signature));

            // This passes only if the reader verifies the query text as it arrived: re-encoding it
            // with uppercase escapes would change the signed bytes.
            HTTPRedirectBinding.GetRequestFromRedirectURL(url, out XmlElement message, out string relayState, out bool signed, TestData.IdPPublicCertificate.PublicKey.Key);

            Assert.True(signed);
            Assert.Equal("a/b", relayState);
        }

        [Fact]
        public void Signature_FromAnotherKeyOrOverAlteredParametersIsRefused()
        {
            string url = HTTPRedirectBinding.CreateRequestRedirectURL("https://idp.example.com/sso", TestData.Message("AuthnRequest"), "r1", TestData.IdPKey);

            // A valid signature checked with the service provider's key instead of the signer's is
            // refused with a signature exception.
            Assert.Throws<SAMLSignatureException>(() => HTTPRedirectBinding.GetRequestFromRedirectURL(url,
                out XmlElement message, out string relayState, out bool signed, TestData.SPPublicCertificate.PublicKey.Key));
            // Changing r1 to r2 changes the signed bytes, so the correct key also refuses it.
            Assert.Throws<SAMLSignatureException>(() => HTTPRedirectBinding.GetRequestFromRedirectURL(url.Replace("RelayState=r1", "RelayState=r2"),
                out XmlElement message, out string relayState, out bool signed, TestData.IdPPublicCertificate.PublicKey.Key));

            // Without a key the signature is reported, not checked.
            HTTPRedirectBinding.GetRequestFromRedirectURL(url.Replace("RelayState=r1", "RelayState=r2"), out XmlElement notChecked, out string state, out bool isSigned, null);
            // The flag reports only that a Signature parameter is present, so true with a null key
            // says nothing about whether the signature is valid.
            Assert.True(isSigned);
        }

        [Fact]
        public void Signature_AlgorithmMustBeKnownAndMatchTheKey()
        {
            // The optional last argument picks rsa-sha1 instead of the default algorithm.
            string sha1URL = HTTPRedirectBinding.CreateRequestRedirectURL("https://idp.example.com/sso", TestData.Message("AuthnRequest"), null, TestData.IdPKey,
                "http://www.w3.org/2000/09/xmldsig#rsa-sha1");
            // The reader takes the algorithm from the URL's SigAlg, so the SHA-1 signature
            // verifies.
            HTTPRedirectBinding.GetRequestFromRedirectURL(sha1URL, out XmlElement message, out string relayState, out bool signed, TestData.IdPPublicCertificate.PublicKey.Key);
            Assert.True(signed);

            // Names ECDSA while the key is RSA. Because this also alters the signed text, the
            // binding exception rather than a signature exception shows the algorithm is checked
            // against the key first.
            string ecdsaURL = Regex.Replace(sha1URL, "SigAlg=[^&]*", "SigAlg=" + HttpUtility.UrlEncode("http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha1"));
            SAMLBindingException mismatch = Assert.Throws<SAMLBindingException>(() => HTTPRedirectBinding.GetRequestFromRedirectURL(ecdsaURL,
                out message, out relayState, out signed, TestData.IdPPublicCertificate.PublicKey.Key));
            Assert.Contains("does not match", mismatch.Message);

            // An unknown algorithm is refused when sending with a signature exception, but when
            // receiving, as below, with a binding exception.
            Assert.Throws<SAMLSignatureException>(() => HTTPRedirectBinding.CreateRequestRedirectURL("https://idp.example.com/sso", TestData.Message("AuthnRequest"), null,
                TestData.IdPKey, "http://example.com/unknown"));
            string unknownURL = Regex.Replace(sha1URL, "SigAlg=[^&]*", "SigAlg=" + HttpUtility.UrlEncode("http://www.w3.org/2001/04/xmldsig-more#rsa-md5"));
            Assert.Throws<SAMLBindingException>(() => HTTPRedirectBinding.GetRequestFromRedirectURL(unknownURL,
                out message, out relayState, out signed, TestData.IdPPublicCertificate.PublicKey.Key));
        }
    }
}
