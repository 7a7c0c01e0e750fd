/*
 * Exercises each SAML binding through the services from JoinedServices.Build. Before every binding
 * call, a test creates a request with JoinedServices.Request or Post. A send writes into that
 * request's response, and the test then builds the receiving request from the result: the query of
 * the Location header, or the hidden fields of the HTML form. SOAP, PAOS and URI need a live peer,
 * so those tests run a LoopbackPartner whose handler plays the other side. A shared RSA key signs
 * and verifies the redirect messages.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using ComponentSpace.Saml2.Bindings.Artifact;
using ComponentSpace.Saml2.Bindings.Paos;
using ComponentSpace.Saml2.Bindings.Post;
using ComponentSpace.Saml2.Bindings.Redirect;
using ComponentSpace.Saml2.Bindings.Soap;
using ComponentSpace.Saml2.Bindings.Uri;
using ComponentSpace.Saml2.Exceptions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ComponentSpace.Saml2.Tests;

public class BindingTests
{
	/// <summary>
	/// Results are compared as exact strings, so a binding must return this XML unchanged.
	/// </summary>
	private const string LogoutResponse =
		"<samlp:LogoutResponse xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" ID=\"_l1\" Version=\"2.0\" IssueInstant=\"2026-01-01T00:00:00Z\">" +
		"<samlp:Status><samlp:StatusCode Value=\"urn:oasis:names:tc:SAML:2.0:status:Success\" /></samlp:Status></samlp:LogoutResponse>";

	/// <summary>
	/// One 2048-bit key is used for both signing and verifying, so a round trip succeeds without
	/// any certificates.
	/// </summary>
	private static readonly RSA rsa = RSA.Create(2048);

	/// <summary>
	/// The result keeps its leading '?', which is the form JoinedServices.Request expects, as the
	/// '?' added by hand further down shows.
	/// </summary>
	private static string Query(string url) => new Uri(url).Query;

	/// <summary>
	/// The pattern matches only hidden inputs written as the post form writes them: attributes in
	/// this order, double quotes and "/&gt;". Values are HTML-decoded, so an escaped relay state
	/// comes back in its raw form.
	/// </summary>
	private static Dictionary<string, string> HiddenFormVariables(string htmlForm)
	{
		return Regex.Matches(htmlForm, "<input type=\"hidden\" name=\"([^\"]*)\" value=\"([^\"]*)\"/>")
			.ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
	}

	/// <summary>
	/// The destination already has a query, so the binding must append its parameters with '&amp;'.
	/// A null key gives an unsigned URL. The Location header is returned so it can be fed to the
	/// receiving side.
	/// </summary>
	private static async Task<string> SendRedirectAsync(IServiceProvider serviceProvider, string message, bool isResponse, string relayState, AsymmetricAlgorithm? key, string? signatureAlgorithm = null)
	{
		var httpContext = JoinedServices.Request(serviceProvider);

		await serviceProvider.GetRequiredService<IHttpRedirectBinding>().SendMessageAsync("https://idp.example.com/sso?tenant=a", message, isResponse, relayState, key, signatureAlgorithm);

		Assert.Equal(StatusCodes.Status302Found, httpContext.Response.StatusCode);

		return httpContext.Response.Headers.Location!;
	}

	// HTTP-Redirect deflates, encodes and signs the query string, and the receiver decodes and verifies it.
	[Fact]
	public async Task HttpRedirectSendsASignedMessageThatTheReceiverVerifies()
	{
		using var serviceProvider = JoinedServices.Build();

		// The relay state contains '?', '&' and '=' so the test can show that it survives encoding
		// intact.
		var url = await SendRedirectAsync(serviceProvider, SchemaValidationTests.AuthnRequest, false, "/return?a=1&b=2", rsa);

		Assert.StartsWith("https://idp.example.com/sso?tenant=a&SAMLRequest=", url);

		JoinedServices.Request(serviceProvider, queryString: Query(url));
		var receiveResult = await serviceProvider.GetRequiredService<IHttpRedirectBinding>().ReceiveMessageAsync(rsa);

		Assert.Equal(SchemaValidationTests.AuthnRequest, receiveResult.Message);
		Assert.Equal("/return?a=1&b=2", receiveResult.RelayState);
		Assert.True(receiveResult.IsSigned);
		// No algorithm was passed, so this asserts the default that an RSA key signs with.
		Assert.Equal("http://www.w3.org/2001/04/xmldsig-more#rsa-sha256", receiveResult.SignatureAlgorithm);
	}

	[Theory]
	[InlineData("http://www.w3.org/2007/05/xmldsig-more#sha384-rsa-MGF1", false)]
	[InlineData("http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256", true)]
	public async Task HttpRedirectSignsWithPssAndEcdsaKeys(string signatureAlgorithm, bool ecdsa)
	{
		using var serviceProvider = JoinedServices.Build();
		using AsymmetricAlgorithm key = ecdsa ? ECDsa.Create(ECCurve.NamedCurves.nistP256) : RSA.Create(2048);

		var url = await SendRedirectAsync(serviceProvider, LogoutResponse, true, "", key, signatureAlgorithm);

		JoinedServices.Request(serviceProvider, queryString: Query(url));
		var redirectBinding = serviceProvider.GetRequiredService<IHttpRedirectBinding>();

		Assert.Equal(LogoutResponse, (await redirectBinding.ReceiveMessageAsync(key)).Message);
		// A freshly generated key of the same type makes verification return false rather than
		// throw.
		Assert.False(await redirectBinding.VerifySignatureAsync(ecdsa ? ECDsa.Create(ECCurve.NamedCurves.nistP256) : RSA.Create(2048)));

		// A key of the other type can't sign with the algorithm.
		await Assert.ThrowsAsync<SamlBindingException>(() => SendRedirectAsync(serviceProvider, LogoutResponse, true, "", ecdsa ? rsa : ECDsa.Create(), signatureAlgorithm));
	}

	[Fact]
	public async Task HttpRedirectRefusesTamperedOrUnsignedMessagesWhenAKeyIsGiven()
	{
		using var serviceProvider = JoinedServices.Build();

		var url = await SendRedirectAsync(serviceProvider, SchemaValidationTests.AuthnRequest, false, "state1", rsa);

		// Only the relay state is edited after signing. The receive still fails, which shows that
		// RelayState is part of the signed bytes.
		JoinedServices.Request(serviceProvider, queryString: Query(url).Replace("RelayState=state1", "RelayState=state2"));
		await Assert.ThrowsAsync<SamlBindingException>(() => serviceProvider.GetRequiredService<IHttpRedirectBinding>().ReceiveMessageAsync(rsa));

		var unsignedUrl = await SendRedirectAsync(serviceProvider, SchemaValidationTests.AuthnRequest, false, "state1", null);
		// With no key, neither Signature nor SigAlg is added to the URL.
		Assert.DoesNotContain("Signature", unsignedUrl);

		JoinedServices.Request(serviceProvider, queryString: Query(unsignedUrl));
		// An unsigned message is accepted when no key is given and reported as unsigned. The next
		// line shows that supplying a key makes a signature mandatory.
		Assert.False((await serviceProvider.GetRequiredService<IHttpRedirectBinding>().ReceiveMessageAsync()).IsSigned);
		await Assert.ThrowsAsync<SamlBindingException>(() => serviceProvider.GetRequiredService<IHttpRedirectBinding>().ReceiveMessageAsync(rsa));

		// The same query on a POST is not treated as a redirect message at all.
		JoinedServices.Request(serviceProvider, "POST", Query(unsignedUrl));
		Assert.False(serviceProvider.GetRequiredService<IHttpRedirectBinding>().IsValid());
		await Assert.ThrowsAsync<SamlBindingException>(() => serviceProvider.GetRequiredService<IHttpRedirectBinding>().ReceiveMessageAsync());
	}

	[Fact]
	public async Task HttpRedirectVerifiesTheQueryStringAsReceivedWhateverItsPercentEncoding()
	{
		using var serviceProvider = JoinedServices.Build();

		// Percent escapes are lower-cased, so for example '/' becomes %2f. EscapeDataString writes
		// a space as %20 rather than '+'.
		string Encode(string value) => Regex.Replace(Uri.EscapeDataString(value), "%[0-9A-F]{2}", m => m.Value.ToLowerInvariant());

		using var deflated = new MemoryStream();
		// The stream is closed before ToArray so that the final deflate block is flushed into the
		// buffer.
		using (var deflateStream = new System.IO.Compression.DeflateStream(deflated, System.IO.Compression.CompressionMode.Compress))
		{
			deflateStream.Write(System.Text.Encoding.UTF8.GetBytes(SchemaValidationTests.AuthnRequest));
		}

		// As another implementation may send it: lower-case escapes, spaces as %20.
		var signedQuery = "SAMLRequest=" + Encode(Convert.ToBase64String(deflated.ToArray())) + "&RelayState=" + Encode("a b/c") +
			"&SigAlg=" + Encode("http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
		// Signing the exact query text means the receiver has to verify the bytes it was sent:
		// rebuilding them from decoded values would give upper-case escapes and a different
		// signature input. PKCS#1 with SHA-256 matches the SigAlg.
		var signature = rsa.SignData(System.Text.Encoding.UTF8.GetBytes(signedQuery), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

		// Signature goes last and is not itself part of the signed text.
		JoinedServices.Request(serviceProvider, queryString: "?" + signedQuery + "&Signature=" + Encode(Convert.ToBase64String(signature)));
		var receiveResult = await serviceProvider.GetRequiredService<IHttpRedirectBinding>().ReceiveMessageAsync(rsa);

		Assert.Equal(SchemaValidationTests.AuthnRequest, receiveResult.Message);
		Assert.Equal("a b/c", receiveResult.RelayState);
	}

	// HTTP-POST writes the auto-posting form, and the receiver reads the message from the posted form.
	[Fact]
	public async Task HttpPostSendsAFormWhosePostTheReceiverReads()
	{
		using var serviceProvider = JoinedServices.Build();

		var httpContext = JoinedServices.Request(serviceProvider);
		// The relay state includes '&' and '"' to check that HTML attribute escaping in the form
		// decodes back exactly.
		await serviceProvider.GetRequiredService<IHttpPostBinding>().SendMessageAsync("https://sp.example.com/acs", LogoutResponse, true, "a&b\"c");

		var htmlForm = JoinedServices.ResponseText(httpContext);
		Assert.Contains("action=\"https://sp.example.com/acs\"", htmlForm);
		Assert.Contains("text/html", httpContext.Response.Headers.ContentType.ToString());

		// The receiver's POST is built from the form's hidden fields, just as the browser would
		// submit them.
		JoinedServices.Post(serviceProvider, HiddenFormVariables(htmlForm));
		var postBinding = serviceProvider.GetRequiredService<IHttpPostBinding>();
		var receiveResult = await postBinding.ReceiveMessageAsync();

		Assert.True(postBinding.IsValid());
		Assert.Equal(LogoutResponse, receiveResult.Message);
		Assert.Equal("a&b\"c", receiveResult.RelayState);
		Assert.Equal("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", receiveResult.Binding);
	}

	[Fact]
	public async Task HttpPostFormAddsTheContentSecurityPolicyAndOtherVariables()
	{
		// Nonce mode is combined with an extra form field whose value needs HTML escaping.
		using var serviceProvider = JoinedServices.Build(configureServices: services => services.Configure<HttpPostFormOptions>(options =>
		{
			options.ContentSecurityPolicy = HttpPostFormOptions.ContentSecurityPolicyOption.Nonce;
			options.OtherFormVariables = () => new Dictionary<string, string> { ["tenant"] = "<a>" };
		}));

		var httpContext = JoinedServices.Request(serviceProvider);
		await serviceProvider.GetRequiredService<IHttpPostBinding>().SendMessageAsync("https://sp.example.com/acs", LogoutResponse, true);

		var htmlForm = JoinedServices.ResponseText(httpContext);
		// The nonce is taken from the header, and the script tag must carry that same value, or
		// the form would not run under the policy.
		var nonce = Regex.Match(httpContext.Response.Headers.ContentSecurityPolicy.ToString(), "script-src 'nonce-([^']+)'").Groups[1].Value;

		Assert.NotEmpty(nonce);
		Assert.Contains("<script nonce=\"" + nonce + "\">", htmlForm);
		// The extra field follows SAMLResponse, and no RelayState field is written because none
		// was given.
		Assert.Equal(["SAMLResponse", "tenant"], HiddenFormVariables(htmlForm).Keys);
		Assert.Contains("value=\"&lt;a&gt;\"", htmlForm);

		using var hashServiceProvider = JoinedServices.Build(configureServices: services => services.Configure<HttpPostFormOptions>(options => options.ContentSecurityPolicy = HttpPostFormOptions.ContentSecurityPolicyOption.Hash));
		// Create builds the form and its headers without writing a response.
		var hashForm = hashServiceProvider.GetRequiredService<IHttpPostForm>().Create("https://sp.example.com/acs", "SAMLResponse", "x");
		// The expected hash covers the default script's body: surrounding whitespace trimmed, the
		// script tags removed and carriage returns dropped.
		var script = new HttpPostFormOptions().JavaScript.Trim().Replace("<script>", "").Replace("</script>", "").Replace("\r", "");

		Assert.Equal("script-src 'sha256-" + Convert.ToBase64String(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(script))) + "'", hashForm.HttpHeaders["Content-Security-Policy"].ToString());
	}

	[Fact]
	public async Task EachRequestIsClaimedByItsOwnBindingOnly()
	{
		using var serviceProvider = JoinedServices.Build();

		// Builds one letter for each binding whose IsValid claims the current request. Every case
		// below expects exactly one letter, or none at all.
		string Claimants()
		{
			return string.Concat(
				serviceProvider.GetRequiredService<IHttpRedirectBinding>().IsValid() ? "R" : "",
				serviceProvider.GetRequiredService<IHttpPostBinding>().IsValid() ? "P" : "",
				serviceProvider.GetRequiredService<IHttpArtifactBinding>().IsValid() ? "A" : "",
				serviceProvider.GetRequiredService<ISoapBinding>().IsValid() ? "S" : "",
				serviceProvider.GetRequiredService<IUriBinding>().IsValid() ? "U" : "");
		}

		JoinedServices.Request(serviceProvider, queryString: "?SAMLRequest=abc");
		Assert.Equal("R", Claimants());

		JoinedServices.Request(serviceProvider, queryString: "?SAMLart=abc");
		Assert.Equal("A", Claimants());

		// An ID query parameter on its own marks a URI binding request.
		JoinedServices.Request(serviceProvider, queryString: "?ID=_a1");
		Assert.Equal("U", Claimants());

		JoinedServices.Post(serviceProvider, new Dictionary<string, string> { ["SAMLResponse"] = "abc" });
		Assert.Equal("P", Claimants());

		JoinedServices.Post(serviceProvider, new Dictionary<string, string> { ["SAMLart"] = "abc" });
		Assert.Equal("A", Claimants());

		// RelayState alone identifies no binding, and a POST receive then fails.
		JoinedServices.Post(serviceProvider, new Dictionary<string, string> { ["RelayState"] = "abc" });
		Assert.Equal("", Claimants());
		await Assert.ThrowsAsync<SamlBindingException>(() => serviceProvider.GetRequiredService<IHttpPostBinding>().ReceiveMessageAsync());

		// A bodiless POST with an XML content type is claimed as SOAP on the strength of the
		// content type alone.
		JoinedServices.Request(serviceProvider, "POST").Request.ContentType = "text/xml; charset=utf-8";
		Assert.Equal("S", Claimants());
	}

	// HTTP-Artifact sends a type 4 artifact by redirect or by form, and the receiver gets the same artifact back.
	[Theory]
	[InlineData(ArtifactEncoding.Url)]
	[InlineData(ArtifactEncoding.Form)]
	public async Task HttpArtifactSendsAnArtifactTheReceiverCanParse(ArtifactEncoding encoding)
	{
		using var serviceProvider = JoinedServices.Build();
		// SourceID is the SHA-1 hash of the entity ID, as checked further down. The message handle
		// is newly created.
		var artifact = new HttpArtifactType4
		{
			SourceID = HttpArtifactType4.CreateSourceId("https://idp.example.com"),
			MessageHandle = HttpArtifactType4.CreateMessageHandle()
		};

		var httpContext = JoinedServices.Request(serviceProvider);
		await serviceProvider.GetRequiredService<IHttpArtifactBinding>().SendArtifactAsync("https://sp.example.com/acs", encoding, artifact, "state");

		// Url encoding puts the artifact in the Location query, while Form puts it in a hidden
		// field that is then posted.
		if (encoding == ArtifactEncoding.Url)
		{
			JoinedServices.Request(serviceProvider, queryString: Query(httpContext.Response.Headers.Location!));
		}
		else
		{
			JoinedServices.Post(serviceProvider, HiddenFormVariables(JoinedServices.ResponseText(httpContext)));
		}

		var artifactBinding = serviceProvider.GetRequiredService<IHttpArtifactBinding>();
		var receiveResult = await artifactBinding.ReceiveArtifactAsync();
		// Parsing the received string back into an artifact lets the test compare its parts, not
		// only its text.
		var receivedArtifact = new HttpArtifactType4(receiveResult.Artifact);

		Assert.True(artifactBinding.IsValid());
		Assert.Equal("state", receiveResult.RelayState);
		Assert.Equal(artifact.ToString(), receiveResult.Artifact);
		Assert.Equal(artifact.SourceID, receivedArtifact.SourceID);
		Assert.Equal(artifact.MessageHandle, receivedArtifact.MessageHandle);
	}

	[Fact]
	public void ArtifactsOfAnotherTypeOrLengthAreRefused()
	{
		// A type 4 artifact is laid out as a 2-byte type code, a 2-byte endpoint index, a 20-byte
		// SourceID and a 20-byte message handle. Here the endpoint index is 0,1.
		var artifact = new HttpArtifactType4 { SourceID = HttpArtifactType4.CreateSourceId("https://idp.example.com"), EndpointIndex = [0, 1] };
		var bytes = artifact.ToArray();

		Assert.Equal([0, 4, 0, 1], bytes.Take(4));
		Assert.Equal(SHA1.HashData("https://idp.example.com"u8.ToArray()), new HttpArtifactType4(artifact.ToString()).SourceID);

		// Setting the second byte to 1 changes the type code from 4 to 1, so both IsValid and the
		// constructor refuse it.
		bytes[1] = 1;
		Assert.False(HttpArtifactType4.IsValid(Convert.ToBase64String(bytes)));
		Assert.Throws<SamlBindingException>(() => new HttpArtifactType4(Convert.ToBase64String(bytes)));
		// Thirty bytes is shorter than the 44 bytes a type 4 artifact takes up.
		Assert.Throws<SamlBindingException>(() => new HttpArtifactType4(Convert.ToBase64String(bytes.Take(30).ToArray())));
	}

	// SOAP carries a request to the partner on 127.0.0.1 and brings its response back.
	[Fact]
	public async Task SoapSendsARequestAndReceivesTheResponse()
	{
		// The partner's handler fills this in so that the test can check the request as it
		// arrived.
		string? receivedRequest = null;

		await using var partner = await LoopbackPartner.StartAsync(async context =>
		{
			var soapBinding = context.RequestServices.GetRequiredService<ISoapBinding>();

			Assert.True(soapBinding.IsValid());
			receivedRequest = (await soapBinding.ReceiveRequestAsync()).Message;
			await soapBinding.SendResponseAsync(LogoutResponse);
		});

		using var serviceProvider = JoinedServices.Build();
		JoinedServices.Request(serviceProvider);

		// The "/soap" path is arbitrary, because the handler answers every path the same way.
		var receiveResult = await serviceProvider.GetRequiredService<ISoapBinding>().SendRequestReceiveResponseAsync(partner.Urls.First() + "/soap", SchemaValidationTests.AuthnRequest);

		Assert.Equal(SchemaValidationTests.AuthnRequest, receivedRequest);
		Assert.Equal(LogoutResponse, receiveResult.Message);
		Assert.Equal("urn:oasis:names:tc:SAML:2.0:bindings:SOAP", receiveResult.Binding);
	}

	[Fact]
	public async Task SoapRefusesErrorsAndContentThatIsNotSoap()
	{
		await using var partner = await LoopbackPartner.StartAsync(async context =>
		{
			// The path chooses the failure: a 500, an HTML body, or, for any other path such as
			// "/empty", a SOAP envelope whose Body is empty.
			switch (context.Request.Path.Value)
			{
				case "/error":
					context.Response.StatusCode = 500;
					break;

				case "/html":
					context.Response.ContentType = "text/html";
					await context.Response.WriteAsync("<html/>");
					break;

				default:
					context.Response.ContentType = "text/xml";
					await context.Response.WriteAsync("<Envelope xmlns=\"http://schemas.xmlsoap.org/soap/envelope/\"><Body/></Envelope>");
					break;
			}
		});

		using var serviceProvider = JoinedServices.Build();
		JoinedServices.Request(serviceProvider);
		var soapBinding = serviceProvider.GetRequiredService<ISoapBinding>();

		foreach (var path in new[] { "/error", "/html", "/empty" })
		{
			// All three answers must be refused with SamlBindingException.
			await Assert.ThrowsAsync<SamlBindingException>(() => soapBinding.SendRequestReceiveResponseAsync(partner.Urls.First() + path, SchemaValidationTests.AuthnRequest));
		}

		// A POST that isn't XML is not claimed as SOAP.
		JoinedServices.Request(serviceProvider, "POST").Request.ContentType = "application/json";
		Assert.False(serviceProvider.GetRequiredService<ISoapBinding>().IsValid());
	}

	// PAOS: the enhanced client fetches the request from the service provider and posts the response back.
	[Fact]
	public async Task PaosCarriesTheRequestToTheClientAndTheResponseBack()
	{
		string? receivedResponse = null;

		await using var serviceProviderHost = await LoopbackPartner.StartAsync(async context =>
		{
			var paosBinding = context.RequestServices.GetRequiredService<IPaosBinding>();

			Assert.True(paosBinding.IsValid());

			// The client fetches the request with GET and posts its response to the same path, so
			// the method alone decides which half to run.
			if (HttpMethods.IsGet(context.Request.Method))
			{
				await paosBinding.SendRequestAsync(SchemaValidationTests.AuthnRequest);
			}
			else
			{
				receivedResponse = (await paosBinding.ReceiveResponseAsync()).Message;
			}
		});

		using var serviceProvider = JoinedServices.Build();
		JoinedServices.Request(serviceProvider);
		var client = serviceProvider.GetRequiredService<IPaosBinding>();

		var receiveResult = await client.ReceiveRequestAsync(serviceProviderHost.Urls.First() + "/ecp");
		await client.SendResponseAsync(serviceProviderHost.Urls.First() + "/ecp", LogoutResponse);

		Assert.Equal(SchemaValidationTests.AuthnRequest, receiveResult.Message);
		Assert.Equal("urn:oasis:names:tc:SAML:2.0:bindings:PAOS", receiveResult.Binding);
		Assert.Equal(LogoutResponse, receivedResponse);

		// A plain request, which carries none of what PAOS requires, is not claimed by the PAOS
		// binding.
		JoinedServices.Request(serviceProvider);
		Assert.False(serviceProvider.GetRequiredService<IPaosBinding>().IsValid());
	}

	// URI: the requester sends an assertion ID and the partner answers with the assertion.
	[Fact]
	public async Task UriSendsAnIDAndReceivesTheAssertion()
	{
		await using var partner = await LoopbackPartner.StartAsync(async context =>
		{
			var uriBinding = context.RequestServices.GetRequiredService<IUriBinding>();

			Assert.True(uriBinding.IsValid());
			var id = (await uriBinding.ReceiveIDAsync()).Message;

			// The received ID is substituted into the assertion, so the test can tell that the
			// partner decoded exactly what was sent.
			await uriBinding.SendResponseAsync(XmlSecurityTests.Assertion.Replace("_a1", id));
		});

		using var serviceProvider = JoinedServices.Build();
		JoinedServices.Request(serviceProvider);

		// The ID contains a space and '&', and the endpoint already has a query, so both the
		// escaping and the appending of the parameter are tested.
		var receiveResult = await serviceProvider.GetRequiredService<IUriBinding>().SendIDReceiveResponseAsync(partner.Urls.First() + "/assertion?tenantID=a", "_id 1&2");

		Assert.Equal(XmlSecurityTests.Assertion.Replace("_a1", "_id 1&2"), receiveResult.Message);
		Assert.Equal("urn:oasis:names:tc:SAML:2.0:bindings:URI", receiveResult.Binding);
	}
}
