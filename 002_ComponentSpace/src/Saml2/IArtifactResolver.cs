using System.Threading.Tasks;

namespace ComponentSpace.Saml2
{
	/// <summary>
	/// Artifact resolver.
	/// </summary>
	public interface IArtifactResolver
	{
		/// <summary>
		/// Resolve the artifact in the HTTP request.
		/// </summary>
		Task ResolveArtifactAsync();
	}
}
