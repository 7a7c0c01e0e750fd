/*
 * Calls the static SAML helpers and SoapBinding directly. The tests cover ID creation, the UTC
 * date text format in both directions, Base64 encoding of an element and back, and refusal of bad
 * Response input and of mismatched SOAP versions. Each test stands alone and builds its XML with
 * TestData.Load.
 */
using System;
using System.Xml;
using ComponentSpace.SAML.Bindings;
using ComponentSpace.SAML.Protocol;
using Xunit;

namespace ComponentSpace.SAML.Tests
{
    /// <summary>
    /// IDs, dates, Base64 messages and SOAP version detection.
    /// </summary>
    public class SamlRuleTests
    {
        [Fact]
        public void CreateID_IsAFreshXmlIdWithoutQuotes()
        {
            string id = SAML.CreateID();

            // VerifyNCName returns its argument when the name is valid and throws otherwise, so
            // this both validates the ID and confirms it comes back unchanged.
            Assert.Equal(id, XmlConvert.VerifyNCName(id));
            Assert.True(id[0] == '_' || char.IsLetter(id[0]));
            Assert.DoesNotContain("'", id);
            Assert.NotEqual(id, SAML.CreateID());
        }

        [Fact]
        public void DateTimes_AreWrittenInUtcAndReadBackAsUtc()
        {
            // A Local time is converted to UTC before formatting, so the expected text is built
            // with ToUniversalTime and depends on the machine's time zone.
            DateTime local = new DateTime(2026, 1, 2, 3, 4, 5, 678, DateTimeKind.Local);
            Assert.Equal(local.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ"), SAML.ToDateTimeString(local));
            Assert.Equal("2026-01-02T03:04:05.678Z", SAML.ToDateTimeString(new DateTime(2026, 1, 2, 3, 4, 5, 678, DateTimeKind.Utc)));

            // The offset is applied on reading: 04:04:05 at +01:00 becomes 03:04:05 with Kind set
            // to Utc.
            DateTime parsed = SAML.ToDateTime("2026-01-02T04:04:05+01:00");
            Assert.Equal(DateTimeKind.Utc, parsed.Kind);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), parsed);

            // Unparsable text surfaces as the library's serialization exception.
            Assert.Throws<SAMLSerializationException>(() => SAML.ToDateTime("yesterday"));
        }

        [Fact]
        public void Base64_RoundTripKeepsWhitespaceAndNonAsciiText()
        {
            // The newline, the indentation and the non-ASCII ü show that the round trip keeps
            // whitespace and the text encoding.
            XmlElement response = TestData.Load("<samlp:Response " + TestData.ProtocolNamespaces + ">\n  <samlp:Status><samlp:StatusMessage>Zürich</samlp:StatusMessage></samlp:Status>\n</samlp:Response>");

            XmlElement decoded = SAML.FromBase64String(SAML.ToBase64String(response));

            Assert.Equal(response.OuterXml, decoded.OuterXml);
            // The decoded element is the root of its own new document.
            Assert.Same(decoded.OwnerDocument.DocumentElement, decoded);
        }

        [Fact]
        public void ResponseFromBase64_RejectsBadInputBeforeTheLicenceCheck()
        {
            Assert.Throws<SAMLSerializationException>(() => new Response("not base64!"));
            // This input is valid Base64, so the failure here comes from what it decodes to, not
            // from the Base64 step.
            Assert.Throws<SAMLSerializationException>(() => new Response(Convert.ToBase64String(new byte[] { 0x3c, 0x61 })));
        }

        [Fact]
        public void SoapEnvelope_IsValidOnlyForItsOwnVersion()
        {
            XmlElement soap11 = TestData.Load("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body/></SOAP-ENV:Envelope>");
            XmlElement soap12 = TestData.Load("<env:Envelope xmlns:env=\"http://www.w3.org/2003/05/soap-envelope\"><env:Body/></env:Envelope>");

            Assert.True(SoapBinding.IsValid(soap11, SoapVersion.SOAPv11));
            Assert.False(SoapBinding.IsValid(soap11, SoapVersion.SOAPv12));
            Assert.True(SoapBinding.IsValid(soap12, SoapVersion.SOAPv12));
            // A SoapVersion cast from an integer that the binding does not handle throws instead
            // of returning false.
            Assert.Throws<SAMLSerializationException>(() => SoapBinding.IsValid(soap12, (SoapVersion)7));
        }
    }
}
