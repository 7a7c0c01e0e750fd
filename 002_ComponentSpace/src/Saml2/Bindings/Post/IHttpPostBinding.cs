using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Bindings.Post
{
	/// <summary>
	/// Define the HTTP POST Binding functionality.
	/// </summary>
	public interface IHttpPostBinding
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
		public Task SendMessageAsync(string url, string message, bool isResponse, string? relayState = null);

		/// <summary>
		/// Receive the XML message.
		/// </summary>
		/// <returns>The receive result.</returns>
		public Task<ReceiveResult> ReceiveMessageAsync();
	}
}
