/*
 * Builds the fixtures the binding tests share: protocol messages parsed from literal XML,
 * certificates loaded from a folder beside the test binaries, a reader for hidden form fields, a
 * loopback HTTP partner and an HttpRequestBase adapter. PartnerServer answers a fixed number of
 * requests on a background task. Its Dispose waits up to ten seconds for that task and rethrows
 * any handler exception, so values a handler captures are read after the using block ends.
 * ListenerRequest lets receive methods read either a live listener request or a literal body.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web;
using System.Xml;

namespace ComponentSpace.SAML2.Bindings.Tests
{
    /// <summary>
    /// Raw SAML messages, the test certificates and the partner provider on 127.0.0.1.
    /// </summary>
    internal static class TestData
    {
        /// <summary>
        /// These are bound to the samlp and saml prefixes in every message that Message builds.
        /// </summary>
        public const string ProtocolNamespace = "urn:oasis:names:tc:SAML:2.0:protocol";
        public const string AssertionNamespace = "urn:oasis:names:tc:SAML:2.0:assertion";

        /// <summary>
        /// A SAML protocol message as an XmlElement parsed from its XML text.
        /// </summary>
        public static XmlElement Message(string name, string id = "_id1", string content = "")
        {
            // Keeping whitespace nodes lets OuterXml comparisons after a round trip cover the text
            // exactly as written.
            XmlDocument document = new XmlDocument { PreserveWhitespace = true };
            // Traced for Message("AuthnRequest"): a samlp:AuthnRequest with ID "_id1" and an
            // Issuer, then the content, which is inserted as raw XML after the Issuer and may use
            // either prefix.
            document.LoadXml(
                "<samlp:" + name + " xmlns:samlp=\"" + ProtocolNamespace + "\" xmlns:saml=\"" + AssertionNamespace + "\" " +
                "ID=\"" + id + "\" Version=\"2.0\" IssueInstant=\"2026-12-18T10:00:00Z\">" +
                "<saml:Issuer>https://sp.example.com</saml:Issuer>" + content + "</samlp:" + name + ">");
            // The element stays owned by its own document, so a caller placing it in another
            // document must import it first.
            return document.DocumentElement;
        }

        public static XmlElement Element(string xml)
        {
            XmlDocument document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        /// <summary>
        /// Each read loads a fresh copy from the pfx file, which holds the identity provider's
        /// private key.
        /// </summary>
        public static X509Certificate2 IdPCertificate => new X509Certificate2(CertificatePath("idp.pfx"), "password");

        public static X509Certificate2 IdPPublicCertificate => new X509Certificate2(CertificatePath("idp.cer"));

        /// <summary>
        /// Only the public part of the service provider certificate; the tests use it as the wrong
        /// verification key.
        /// </summary>
        public static X509Certificate2 SPPublicCertificate => new X509Certificate2(CertificatePath("sp.cer"));

        /// <summary>
        /// Each read loads the certificate again and returns its private key for signing.
        /// </summary>
        public static AsymmetricAlgorithm IdPKey => IdPCertificate.PrivateKey;

        private static string CertificatePath(string fileName)
        {
            // Resolved against the application base directory, so the Certificates folder must sit
            // beside the test binaries.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Certificates", fileName);
        }

        /// <summary>
        /// Reads the value of a hidden control from an HTML form.
        /// </summary>
        public static string HiddenControl(string html, string name)
        {
            // Traced for "SAMLRequest": it searches for name="SAMLRequest" value=", so it finds
            // the control only when name comes before value and both use double quotes.
            string start = "name=\"" + name + "\" value=\"";
            int index = html.IndexOf(start, StringComparison.Ordinal);

            // A control that is not found gives null, which is passed on as an absent value.
            if (index < 0)
                return null;

            index += start.Length;
            // Takes the text up to the closing quote and HTML-decodes it, since the form writes
            // its values entity-escaped.
            return WebUtility.HtmlDecode(html.Substring(index, html.IndexOf('"', index) - index));
        }
    }

    /// <summary>
    /// The partner provider: an HttpListener on a free port of 127.0.0.1 that hands each request to the handler.
    /// </summary>
    internal sealed class PartnerServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Task serving;

        /// <summary>
        /// The server answers exactly the given number of requests, then its task ends; every test
        /// here uses the default of one.
        /// </summary>
        public PartnerServer(Action<HttpListenerContext> handler, int requests = 1)
        {
            // Binding port 0 makes the system choose a free port; the port is released so
            // HttpListener can take it.
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();

            // HttpListener requires every prefix to end with a slash.
            URL = "http://127.0.0.1:" + port + "/saml/";
            listener.Prefixes.Add(URL);
            listener.Start();

            serving = Task.Run(() =>
            {
                for (int i = 0; i < requests; ++i)
                {
                    // Blocks until the next request arrives.
                    HttpListenerContext context = listener.GetContext();

                    try
                    {
                        handler(context);
                    }
                    catch (Exception exception)
                    {
                        // The exception is kept for Dispose to rethrow, and the 500 status fails
                        // the requester instead of leaving it waiting.
                        Error = exception;
                        context.Response.StatusCode = 500;
                    }
                    finally
                    {
                        // Closing sends the response whether the handler succeeded or failed.
                        context.Response.Close();
                    }
                }
            });
        }

        public string URL { get; }

        /// <summary>
        /// The exception the handler threw, if any.
        /// </summary>
        public Exception Error { get; private set; }

        public void Dispose()
        {
            // Waits at most ten seconds for the handler before closing the listener.
            serving.Wait(TimeSpan.FromSeconds(10));
            listener.Close();

            if (Error != null)
                throw new AggregateException("The partner failed.", Error);
        }
    }

    /// <summary>
    /// The request of an HttpListener seen as the HttpRequestBase that a web host gives the library.
    /// </summary>
    internal sealed class ListenerRequest : HttpRequestBase
    {
        private readonly HttpListenerRequest request;
        private readonly Stream inputStream;
        private readonly NameValueCollection empty = new NameValueCollection();

        /// <summary>
        /// Wraps a live request; every member reads through to it.
        /// </summary>
        public ListenerRequest(HttpListenerRequest request)
        {
            this.request = request;
            // The input stream is captured once here, so the library reads the body from this
            // stream.
            inputStream = request.InputStream;
        }

        /// <summary>
        /// Body-only form: no listener request is stored, so the members below fall back to POST, a
        /// fixed loopback URL and empty collections.
        /// </summary>
        public ListenerRequest(string body)
        {
            inputStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(body));
        }

        public override Stream InputStream => inputStream;
        public override string HttpMethod => request?.HttpMethod ?? "POST";
        /// <summary>
        /// Mirrors HttpMethod and ignores any assignment.
        /// </summary>
        public override string RequestType { get => HttpMethod; set { } }
        public override Uri Url => request?.Url ?? new Uri("http://127.0.0.1/saml/");
        public override string RawUrl => request?.RawUrl ?? "/saml/";
        public override NameValueCollection Headers => request?.Headers ?? empty;
        public override NameValueCollection QueryString => request?.QueryString ?? empty;
        /// <summary>
        /// No form fields are exposed, even for a POST, so receivers that read the body must use
        /// InputStream.
        /// </summary>
        public override NameValueCollection Form => empty;
        /// <summary>
        /// Gives a new empty collection on each read, so no cookies are ever seen.
        /// </summary>
        public override HttpCookieCollection Cookies => new HttpCookieCollection();
    }
}
