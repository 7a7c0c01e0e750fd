/*
 * Checks the HTML and encoding details of the HTTP-POST and HTTP-Artifact bindings without a
 * network. The form tests write to a stream or SAMLHttpResponse and inspect the HTML for attribute
 * escaping, hidden control values, per-thread target and template overrides, and the script hash
 * for a Content-Security-Policy. The receive tests pass SAMLHttpRequest objects that lack a POST,
 * a message or valid Base64 and expect the matching exception. The artifact tests take a type 4
 * artifact apart byte by byte and check that wrong lengths, type codes and text are refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using Xunit;

namespace ComponentSpace.SAML2.Bindings.Tests
{
    /// <summary>
    /// HTTP-POST: the auto-submitting form and its receipt; HTTP-Artifact: the type 4 artifact and its form.
    /// </summary>
    public class FormAndArtifactRuleTests
    {
        [Fact]
        public void Form_EncodesTheActionAndControlsAndItsScriptMatchesThePolicyHash()
        {
            XmlElement authnRequest = TestData.Message("AuthnRequest");

            using (MemoryStream stream = new MemoryStream())
            {
                // The action URL and relay state contain &, quotes and <, to show that each is
                // HTML-escaped in its attribute while the decoded control value stays the raw
                // text.
                HTTPPostBinding.SendRequest(stream, "https://idp.example.com/sso?a=1&b=\"2\"", authnRequest, "x<y\"z");
                string html = Encoding.UTF8.GetString(stream.ToArray());

                Assert.Contains("action=\"https://idp.example.com/sso?a=1&amp;b=&quot;2&quot;\"", html);
                Assert.Contains("target=\"_self\"", html);
                Assert.Contains("name=\"RelayState\" value=\"x&lt;y&quot;z\"", html);
                Assert.Equal("x<y\"z", TestData.HiddenControl(html, "RelayState"));
                // The SAMLRequest control holds plain Base64 of the UTF-8 XML, as the direct
                // decode without decompression shows.
                Assert.Equal(authnRequest.OuterXml, Encoding.UTF8.GetString(Convert.FromBase64String(TestData.HiddenControl(html, "SAMLRequest"))));

                // Singleline lets the dot cross newlines, and CRLF is folded to LF, so the script
                // is hashed with LF line endings, which is what the policy hash has to match.
                string script = Regex.Match(html, "<script>(.*)</script>", RegexOptions.Singleline).Groups[1].Value.Replace("\r\n", "\n");
                using (SHA256 sha256 = SHA256.Create())
                {
                    // The expected source is "sha256-" plus the Base64 SHA-256 of the script's
                    // UTF-8 bytes.
                    Assert.Equal("sha256-" + Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(script))),
                        HTTPPostBinding.CreateContentSecurityPolicyHashedScriptSource());
                }
            }
        }

        [Fact]
        public void Form_TargetAndTemplateHoldForTheCurrentThreadOnly()
        {
            try
            {
                // Both overrides are set inside try, so finally puts them back to null even when
                // an assertion fails and they do not carry into later tests on this thread.
                HTTPPostBinding.HTMLFormTarget = "_top";
                // The template uses the {actionURL}, {target} and {hiddenControls} placeholders
                // that the binding fills in.
                HTTPPostBinding.HTMLFormTemplate = "<form action=\"{actionURL}\" target=\"{target}\">{hiddenControls}</form><script>go()</script>";

                using (SAMLHttpResponse httpResponse = new SAMLHttpResponse())
                {
                    HTTPPostBinding.SendResponse(httpResponse, "https://sp.example.com/acs", TestData.Message("Response"), null);
                    string html = httpResponse.GetOutputAsString();

                    Assert.StartsWith("<form action=\"https://sp.example.com/acs\" target=\"_top\">", html);
                    // With a null relay state no RelayState control is written at all.
                    Assert.DoesNotContain("RelayState", html);
                }

                string otherThreadTarget = null;
                // A new thread still sees _self, so the override set above is not shared across
                // threads.
                Thread otherThread = new Thread(() => otherThreadTarget = HTTPPostBinding.HTMLFormTarget);
                otherThread.Start();
                otherThread.Join();
                Assert.Equal("_self", otherThreadTarget);
            }
            finally
            {
                HTTPPostBinding.HTMLFormTarget = null;
                HTTPPostBinding.HTMLFormTemplate = null;
            }
        }

        [Fact]
        public void PostData_IsTheURLEncodedFormOfTheMessageAndRelayState()
        {
            XmlElement logoutResponse = TestData.Message("LogoutResponse");
            // The relay state holds + and &, which must be percent-encoded to stay one form field.
            string postData = HTTPPostBinding.CreateResponsePostData(logoutResponse, "a+b&c");

            // The pattern shows the Base64 value has no raw +, / or = left, and that the relay
            // state encodes + as %2b and & as %26 in lower case.
            Assert.Matches("^SAMLResponse=[^&+/=]+&RelayState=a%2bb%26c$", postData);

            var form = HttpUtility.ParseQueryString(postData);
            Assert.Equal(logoutResponse.OuterXml, SAML.FromBase64String(form["SAMLResponse"]).OuterXml);
            Assert.Equal("a+b&c", form["RelayState"]);
        }

        [Fact]
        public void Receive_RefusesAGetAMissingMessageAndBrokenBase64()
        {
            Uri url = new Uri("https://sp.example.com/acs");

            // A request built from a URL and null is not a POST, and ReceiveResponse refuses it
            // with a message saying so.
            SAMLBindingException get = Assert.Throws<SAMLBindingException>(() =>
                HTTPPostBinding.ReceiveResponse(new SAMLHttpRequest(url, null), out XmlElement message, out string relayState));
            Assert.Contains("not an HTTP POST", get.Message);

            // This request carries a LogoutRequest and relay state r1, so asking it for a response
            // fails on the missing SAMLResponse.
            SAMLHttpRequest requestOnly = new SAMLHttpRequest(TestData.Message("LogoutRequest"), "r1", url, null);
            SAMLBindingException missing = Assert.Throws<SAMLBindingException>(() =>
                HTTPPostBinding.ReceiveResponse(requestOnly, out XmlElement message, out string relayState));
            Assert.Contains("SAMLResponse", missing.Message);

            // ReceiveMessage accepts either message kind and reports through isRequest which one
            // it found.
            HTTPPostBinding.ReceiveMessage(requestOnly, out XmlElement received, out string state, out bool isRequest);
            Assert.True(isRequest);
            Assert.Equal("r1", state);

            // With neither message present, ReceiveMessage throws a binding exception.
            Assert.Throws<SAMLBindingException>(() => HTTPPostBinding.ReceiveMessage(new SAMLHttpRequest(url, null), out received, out state, out isRequest));
            // Bad Base64 passes the binding checks and fails when decoded, so the exception is a
            // serialization one rather than a binding one.
            Assert.Throws<SAMLSerializationException>(() =>
                HTTPPostBinding.ReceiveResponse(new SAMLHttpRequest("not base64!", null, false, url, null), out received, out state));
        }

        [Fact]
        public void Artifact_Type4IsTypeCodeEndpointIndexSourceIDAndHandle()
        {
            byte[] handle = HTTPArtifactType4.CreateMessageHandle();
            byte[] sourceID = HTTPArtifactType4.CreateSourceId("https://idp.example.com");
            string artifact = new HTTPArtifactType4(new byte[] { 0, 2 }, sourceID, handle).ToString();
            byte[] bytes = Convert.FromBase64String(artifact);

            // The 44 bytes are a 2-byte type code, 2-byte endpoint index, 20-byte source ID and
            // 20-byte handle; Base64 of 44 bytes is ceil(44 / 3) × 4 = 60 characters.
            Assert.Equal(60, artifact.Length);
            Assert.Equal(44, bytes.Length);
            Assert.Equal(new byte[] { 0, 4, 0, 2 }, bytes.Take(4));
            using (SHA1 sha1 = SHA1.Create())
            {
                // The source ID is the 20-byte SHA-1 of the issuer name's UTF-8 bytes.
                Assert.Equal(sha1.ComputeHash(Encoding.UTF8.GetBytes("https://idp.example.com")), bytes.Skip(4).Take(20));
            }
            Assert.Equal(handle, bytes.Skip(24));
            // A second call gives a different handle.
            Assert.NotEqual(handle, HTTPArtifactType4.CreateMessageHandle());

            HTTPArtifactType4 parsed = new HTTPArtifactType4(artifact);
            Assert.Equal(new byte[] { 0, 4 }, parsed.TypeCode);
            Assert.Equal(new byte[] { 0, 2 }, parsed.EndpointIndex);
            Assert.Equal(sourceID, parsed.SourceID);
            Assert.Equal(handle, parsed.MessageHandle);
            Assert.True(HTTPArtifactType4.IsValid(artifact));
        }

        [Fact]
        public void Artifact_WrongTypeCodeLengthOrTextIsRefused()
        {
            // Only the second byte is set, so the length is right and only the type code differs
            // from 0 4.
            byte[] type1 = new byte[44];
            type1[1] = 1;
            // The type code is right, but 2 + 41 = 43 bytes is one short of 44.
            string shortArtifact = Convert.ToBase64String(new byte[] { 0, 4 }.Concat(new byte[41]).ToArray());

            Assert.False(HTTPArtifactType4.IsValid(Convert.ToBase64String(type1)));
            Assert.False(HTTPArtifactType4.IsValid(shortArtifact));
            Assert.False(HTTPArtifactType4.IsValid("not an artifact"));
            Assert.Throws<SAMLBindingException>(() => new HTTPArtifactType4(Convert.ToBase64String(type1)));
            Assert.Throws<SAMLBindingException>(() => new HTTPArtifactType4(shortArtifact));
            Assert.Throws<SAMLBindingException>(() => new HTTPArtifactType4("not an artifact"));
            // The two-argument constructor takes the source ID and handle, and a 19-byte source ID
            // is refused.
            Assert.Throws<SAMLBindingException>(() => new HTTPArtifactType4(new byte[19], new byte[20]));
            // A 3-byte endpoint index is refused, where the accepted ones are two bytes.
            Assert.Throws<SAMLBindingException>(() => new HTTPArtifactType4(new byte[3], new byte[20], new byte[20]));
        }

        [Fact]
        public void Artifact_IsPostedInAFormAndReadFromIt()
        {
            // This constructor is given no endpoint index.
            HTTPArtifactType4 artifact = new HTTPArtifactType4(HTTPArtifactType4.CreateSourceId("https://sp.example.com"), HTTPArtifactType4.CreateMessageHandle());

            using (SAMLHttpResponse httpResponse = new SAMLHttpResponse())
            using (SAMLHttpRequest httpRequest = new SAMLHttpRequest())
            {
                HTTPArtifactBinding.SendArtifactInForm(httpResponse, "https://idp.example.com/artifact", artifact, "r1");
                string html = httpResponse.GetOutputAsString();
                Assert.Equal("text/html; charset=utf-8", httpResponse.Headers["Content-Type"]);

                // The form is still empty, so there is no SAMLart to receive and the call throws.
                Assert.Throws<SAMLBindingException>(() => HTTPArtifactBinding.ReceiveArtifactInForm(httpRequest, out HTTPArtifact missing, out string state));

                // The hidden control values are copied into the request's form, as a browser
                // posting the page would send them.
                httpRequest.Form["SAMLart"] = TestData.HiddenControl(html, "SAMLart");
                httpRequest.Form["RelayState"] = TestData.HiddenControl(html, "RelayState");
                HTTPArtifactBinding.ReceiveArtifactInForm(httpRequest, out HTTPArtifact received, out string relayState);

                Assert.Equal(artifact.ToString(), received.ToString());
                Assert.Equal("r1", relayState);
            }
        }
    }
}
