using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Bindings.Paos
{
	/// <summary>
	/// Define the PAOS Binding functionality.
	/// </summary>
	public interface IPaosBinding
	{
		/// <summary>
		/// Is valid?
		/// </summary>
		/// <returns>True if the binding is valid, false otherwise.</returns>
		public bool IsValid();

		/// <summary>
		/// Send the SAML request over PAOS.
		/// </summary>
		/// <param name="message">The XML message.</param>
		public Task SendRequestAsync(string message);

		/// <summary>
		/// Receive the SAML request over PAOS.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns>The receive result.</returns>
		public Task<ReceiveResult> ReceiveRequestAsync(string url);

		/// <summary>
		/// Send the SAML response over PAOS.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="message">The XML message.</param>
		public Task SendResponseAsync(string url, string message);

		/// <summary>
		/// Receive the SAML response over PAOS.
		/// </summary>
		/// <returns>The receive result.</returns>
		public Task<ReceiveResult> ReceiveResponseAsync();
	}
}
