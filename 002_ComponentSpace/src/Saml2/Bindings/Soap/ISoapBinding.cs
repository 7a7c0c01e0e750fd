using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Bindings.Soap
{
	/// <summary>
	/// Define the SOAP Binding functionality.
	/// </summary>
	public interface ISoapBinding
	{
		/// <summary>
		/// Is valid?
		/// </summary>
		/// <returns>True if the binding is valid, false otherwise.</returns>
		public bool IsValid();

		/// <summary>
		/// Sends a SOAP request and receives the response.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="message">The XML message.</param>
		/// <returns>The receive result.</returns>
		public Task<ReceiveResult> SendRequestReceiveResponseAsync(string url, string message);

		/// <summary>
		/// Receive the SOAP request.
		/// </summary>
		/// <returns>The receive result.</returns>
		public Task<ReceiveResult> ReceiveRequestAsync();

		/// <summary>
		/// Send a SOAP response.
		/// </summary>
		/// <param name="message">The message.</param>
		public Task SendResponseAsync(string message);
	}
}
