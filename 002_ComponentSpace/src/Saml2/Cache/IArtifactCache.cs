using System;
using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Cache
{
	/// <summary>
	/// Defines the artifact cache functionality.
	/// </summary>
	public interface IArtifactCache
	{
		/// <summary>
		/// Add an artifact.
		/// </summary>
		/// <param name="artifact">The artifact.</param>
		/// <param name="artifactState">The artifact state.</param>
		/// <param name="expirationDateTime">The expiration date/time.</param>
		public Task AddAsync(string artifact, string artifactState, DateTime expirationDateTime);

		/// <summary>
		/// Remove an artifact.
		/// </summary>
		/// <param name="artifact">The artifact.</param>
		/// <returns>The artifact state or null if the artifact is not found.</returns>
		public Task<string?> RemoveAsync(string artifact);
	}
}
