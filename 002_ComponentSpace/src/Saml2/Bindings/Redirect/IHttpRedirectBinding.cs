using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Bindings.Redirect
{
	/// <summary>
	/// Define the HTTP Redirect Binding functionality.
	/// </summary>
	public interface IHttpRedirectBinding
	{
		/// <summary>
		/// Is valid?
		/// </summary>
		/// <returns>True if the binding is valid, false otherwise.</returns>
		public bool IsValid();

		/// <summary>
		/// Send the XML message.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="message">The XML message.</param>
		/// <param name="isResponse">True if the message is a response, false otherwise.</param>
		/// <param name="relayState">The optional relay state.</param>
		/// <param name="key">The optional asymmetric key.</param>
		/// <param name="signatureAlgorithm">The optional signature algorithm.</param>
		public Task SendMessageAsync(string url, string message, bool isResponse,
			string? relayState = null,
			AsymmetricAlgorithm? key = null, string? signatureAlgorithm = null);

		/// <summary>
		/// Receive the XML message.
		/// </summary>
		/// <param name="key">The optional asymmetric key.</param>
		/// <returns>The receive result.</returns>
		public Task<ReceiveResult> ReceiveMessageAsync(AsymmetricAlgorithm? key = null);

		/// <summary>
		/// Verify the signature.
		/// </summary>
		/// <param name="key">The asymmetric key.</param>
		/// <returns>True if the signature is valid, false otherwise.</returns>
		public Task<bool> VerifySignatureAsync(AsymmetricAlgorithm key);
	}
}
