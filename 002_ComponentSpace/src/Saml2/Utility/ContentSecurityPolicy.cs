using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ComponentSpace.SAML2.Utility
{
	/// <summary>
	/// Implements content security policy utility methods.
	/// </summary>
	public static class ContentSecurityPolicy
	{
		/// <summary>
		/// Gets the script from the HTML.
		/// </summary>
		/// <param name="html">The HTML containing a script tag.</param>
		/// <returns>The script.</returns>
		public static string GetScript(string html)
		{
			Regex regex = new Regex("(?<=<script[^>]*>).*(?=</script>)", RegexOptions.Singleline);
			return regex.Match(html).Value;
		}

		/// <summary>
		/// Hashes the script.
		/// </summary>
		/// <param name="script">The script.</param>
		/// <returns>The hashed value.</returns>
		public static string HashScript(string script)
		{
			// Ensure the line endings are in the same format as the browser.
			script = script.Replace("\r\n", "\n");

			byte[] hash = null;

			using (SHA256 sha256 = SHA256.Create())
			{
				hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(script));
			}

			return Convert.ToBase64String(hash);
		}

		/// <summary>
		/// Creates the hashed script source.
		/// </summary>
		/// <param name="script">The script.</param>
		/// <returns>The hashed script source.</returns>
		public static string CreateHashedScriptSource(string script)
		{
			return string.Format("sha256-{0}", HashScript(script));
		}
	}
}
