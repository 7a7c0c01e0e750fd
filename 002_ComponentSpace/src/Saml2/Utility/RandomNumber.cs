using System;
using System.Buffers.Text;
using System.Security.Cryptography;

namespace ComponentSpace.Saml2.Utility
{
	/// <summary>
	/// Generates cryptographically random bytes, identifiers and strings.
	/// </summary>
	internal static class RandomNumber
	{
		/// <summary>
		/// Generates random bytes.
		/// </summary>
		/// <param name="length">The number of bytes.</param>
		/// <returns>The random bytes.</returns>
		public static byte[] GenerateRandomBytes(int length)
		{
			return RandomNumberGenerator.GetBytes(length);
		}

		/// <summary>
		/// Generates a random ID that is a valid xs:ID (it doesn't start with a digit).
		/// </summary>
		/// <param name="length">The number of random bytes.</param>
		/// <returns>The random ID.</returns>
		public static string GenerateRandomID(int length)
		{
			return "_" + Convert.ToHexString(GenerateRandomBytes(length)).ToLowerInvariant();
		}

		/// <summary>
		/// Generates a base-64 URL encoded random string.
		/// </summary>
		/// <param name="length">The number of random bytes.</param>
		/// <returns>The base-64 URL encoded random string.</returns>
		public static string GenerateBase64UrlEncodedRandomString(int length)
		{
			return Base64Url.EncodeToString(GenerateRandomBytes(length));
		}
	}
}
