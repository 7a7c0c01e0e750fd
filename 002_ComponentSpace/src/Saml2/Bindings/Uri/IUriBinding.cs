using System;
using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Bindings.Uri
{
	/// <summary>
	/// Define the URI Binding functionality.
	/// </summary>
	public interface IUriBinding
	{
		/// <summary>
		/// Is valid?
		/// </summary>
		/// <returns>True if the binding is valid, false otherwise.</returns>
		public bool IsValid();

		/// <summary>
		/// Sends a request and receives the response.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="id">The request ID.</param>
		/// <returns>The receive result.</returns>
		public Task<ReceiveResult> SendIDReceiveResponseAsync(string url, string id);

		/// <summary>
		/// Receive the request ID.
		/// </summary>
		/// <returns>The receive result.</returns>
		public Task<ReceiveResult> ReceiveIDAsync();

		/// <summary>
		/// Send the response.
		/// </summary>
		/// <param name="message">The message.</param>
		public Task SendResponseAsync(string message);
	}
}
