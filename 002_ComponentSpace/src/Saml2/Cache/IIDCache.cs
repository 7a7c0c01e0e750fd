using System;
using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Cache
{
	/// <summary>
	/// Defines the ID cache functionality.
	/// </summary>
	public interface IIDCache
	{
		/// <summary>
		/// Add an ID.
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <param name="expirationDateTime">The expiration date/time.</param>
		/// <returns>True if the ID was added, false if there's already a cache entry with the same ID.</returns>
		public Task<bool> AddAsync(string id, DateTime expirationDateTime);

		/// <summary>
		/// Remove an ID.
		/// </summary>
		/// <param name="id">The ID.</param>
		public Task RemoveAsync(string id);
	}
}
