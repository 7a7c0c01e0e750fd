using System;

namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// Defines the interface for an ID cache.
	/// </summary>
	public interface IIDCache
	{
		/// <summary>
		/// Adds an SAML message ID with an expiration date and time.
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <param name="expirationDateTime">The expiration date and time.</param>
		/// <returns><c>true</c> if the ID is added; otherwise, <c>false</c>.</returns>
		bool Add(string id, DateTime expirationDateTime);
	}
}
