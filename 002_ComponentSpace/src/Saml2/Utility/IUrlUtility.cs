using System;

namespace ComponentSpace.Saml2.Utility
{
	/// <summary>
	/// Interface for URL utilities.
	/// </summary>
	public interface IUrlUtility
	{
		/// <summary>
		/// Determine whether the URL is absolute.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns>True if the URL is absolute, otherwise false.</returns>
		bool IsAbsoluteUrl(string url);

		/// <summary>
		/// Convert a relative URL to an absolute URL.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns>The absolute URL.</returns>
		string ToAbsoluteUrl(string url);

		/// <summary>
		/// Convert the protocol part of the URL to HTTPS.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns>The updated URL.</returns>
		string ToHttpsUrl(string url);

		/// <summary>
		/// Append the path to the URL.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="path">The path.</param>
		/// <returns>The updated URL.</returns>
		string AppendPath(string url, string path);

		/// <summary>
		/// Logs the request.
		/// </summary>
		void LogRequest();
	}
}
