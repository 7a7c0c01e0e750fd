/*
 * Records assertion IDs in the ASP.NET cache of the current HTTP context so that a second sighting
 * of the same ID can be detected. Add returns false when the ID is already cached. Entries are
 * keyed by the ID, store the ID itself as value, and drop out at an absolute expiry time.
 */
using System;
using System.Collections.Generic;
using ComponentSpace.SAML2.Utility;
using System.Web.Caching;

namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// Provides an application cache used to store assertions for replay protection.
	/// </summary>
	public static class AssertionIDCache
	{
		/// <summary>
		/// One hour by default; shared by every caller and read at each Add, so a change affects
		/// only entries added later.
		/// </summary>
		static TimeSpan expiration = new TimeSpan(1, 0, 0);

		/// <summary>
		/// Gets or sets the cache entry expiration.
		/// </summary>
		public static TimeSpan Expiration
		{
			get { return expiration; }
			set { expiration = value; }
		}

		/// <summary>
		/// Adds an assertion ID (AssertionID) to the cache.
		/// </summary>
		/// <param name="id">The assertion ID.</param>
		/// <returns>True if the assertion ID could be added to the cache.</returns>
		public static bool Add(string id)
		{
			// Cache.Add returns null when the key is newly inserted and returns the existing value
			// when the key is already present, without replacing that value or extending its
			// expiry. Example: at 10:00 with the default, "a" is held until 11:00, and a second
			// Add of "a" before then returns false.
			return SAML.GetHttpContext().Cache.Add(
				id,
				id,
				null,
				DateTime.Now.Add(expiration),
				Cache.NoSlidingExpiration,
				CacheItemPriority.Normal,
				null) == null;
		}

		/// <summary>
		/// Adds an assertion to the cache.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion.</param>
		/// <returns>True if the assertion could be added to the cache.</returns>
		public static bool Add(SAMLAssertion samlAssertion)
		{
			DateTime expirationTime = DateTime.Now.Add(expiration);

			// A NotOnOrAfter of DateTime.MaxValue counts as absent, so the default applies;
			// otherwise the entry lasts exactly as long as the assertion is valid, in local time
			// to match DateTime.Now.
			if (samlAssertion.Conditions != null)
			{
				if (samlAssertion.Conditions.NotOnOrAfter != DateTime.MaxValue)
				{
					expirationTime = samlAssertion.Conditions.NotOnOrAfter.ToLocalTime();
				}
			}

			return SAML.GetHttpContext().Cache.Add(
				samlAssertion.ID,
				samlAssertion.ID,
				null,
				expirationTime,
				Cache.NoSlidingExpiration,
				CacheItemPriority.Normal,
				null) == null;
		}

		/// <summary>
		/// Checks if an assertion ID exists in the cache.
		/// </summary>
		/// <param name="id">The assertion id.</param>
		/// <returns>True if the assertion ID exists in the cache.</returns>
		public static bool Contains(string id)
		{
			// The stored value is never null, so a null result means the ID is absent or has
			// expired.
			return SAML.GetHttpContext().Cache.Get(id) != null;
		}

		/// <summary>
		/// Removes an assertion ID from the cache.
		/// </summary>
		/// <param name="id">The assertion id.</param>
		public static void Remove(string id)
		{
			SAML.GetHttpContext().Cache.Remove(id);
		}
	}
}
