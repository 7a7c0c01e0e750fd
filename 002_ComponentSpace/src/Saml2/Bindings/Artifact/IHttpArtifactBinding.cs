using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Bindings.Artifact
{
	/// <summary>
	/// Define the HTTP Artifact Binding functionality.
	/// </summary>
	public interface IHttpArtifactBinding
	{
		/// <summary>
		/// Is valid?
		/// </summary>
		/// <returns>True if the binding is valid, false otherwise.</returns>
		public bool IsValid();

		/// <summary>
		/// Send an artifact.
		/// </summary>
		/// <param name="url">The destination URL.</param>
		/// <param name="encoding">The artifact encoding.</param>
		/// <param name="artifact">The HTTP artifact.</param>
		/// <param name="relayState">The optional relay state</param>
		public Task SendArtifactAsync(string url, ArtifactEncoding encoding, HttpArtifact artifact, string? relayState = null);

		/// <summary>
		/// Receive an artifact.
		/// </summary>
		/// <returns>The receive result.</returns>
		public Task<ReceiveResult> ReceiveArtifactAsync();
	}
}
