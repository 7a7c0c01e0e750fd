using System;
using System.Text.RegularExpressions;

namespace ComponentSpace.SAML2.Utility
{
	//////////////////////////////////////////////////////////////////
	/// <summary>
	/// Detects the browsers that mishandle the SameSite=None cookie attribute: those that treat it as
	/// SameSite=Strict (the WebKit bug of iOS 12 and of macOS 10.14 Safari and embedded browsers) and
	/// those that reject the cookie altogether (Chrome 51 to 66 and UC Browser before 12.13.2).
	/// </summary>
	internal static class SameSiteNone
	{
		private static readonly Regex iosVersion = new Regex(@"\(iP.+; CPU .*OS (\d+)[_\d]*.*\) AppleWebKit\/");
		private static readonly Regex macosxVersion = new Regex(@"\(Macintosh;.*Mac OS X (\d+)_(\d+)[_\d]*.*\) AppleWebKit\/");
		private static readonly Regex safari = new Regex(@"Version\/.* Safari\/");
		private static readonly Regex macEmbeddedBrowser = new Regex(@"^Mozilla\/[\.\d]+ \(Macintosh;.*Mac OS X [_\d]+\) AppleWebKit\/[\.\d]+ \(KHTML, like Gecko\)$");
		private static readonly Regex chromiumBased = new Regex(@"Chrom(e|ium)");
		private static readonly Regex chromiumVersion = new Regex(@"Chrom[^ \/]+\/(\d+)[\.\d]* ");
		private static readonly Regex ucBrowserVersion = new Regex(@"UCBrowser\/(\d+)\.(\d+)\.(\d+)[\.\d]* ");

		/// <summary>
		/// Indicates whether the browser handles the SameSite=None cookie attribute.
		/// </summary>
		/// <param name="userAgent">The browser's user agent, or null if unknown.</param>
		/// <returns><c>true</c> if SameSite=None is supported; otherwise, <c>false</c>.</returns>
		public static bool IsSupported(string userAgent)
		{
			if (String.IsNullOrEmpty(userAgent))
			{
				return true;
			}

			return !HasWebKitSameSiteBug(userAgent) && !DropsUnrecognizedSameSiteCookies(userAgent);
		}

		private static bool HasWebKitSameSiteBug(string userAgent)
		{
			Match match = iosVersion.Match(userAgent);

			if (match.Success && match.Groups[1].Value == "12")
			{
				return true;
			}

			match = macosxVersion.Match(userAgent);

			return match.Success && match.Groups[1].Value == "10" && match.Groups[2].Value == "14" &&
				((safari.IsMatch(userAgent) && !chromiumBased.IsMatch(userAgent)) || macEmbeddedBrowser.IsMatch(userAgent));
		}

		private static bool DropsUnrecognizedSameSiteCookies(string userAgent)
		{
			if (userAgent.Contains("UCBrowser/"))
			{
				Match ucMatch = ucBrowserVersion.Match(userAgent);

				if (!ucMatch.Success)
				{
					return true;
				}

				Version version = new Version(int.Parse(ucMatch.Groups[1].Value), int.Parse(ucMatch.Groups[2].Value), int.Parse(ucMatch.Groups[3].Value));

				return version < new Version(12, 13, 2);
			}

			if (!chromiumBased.IsMatch(userAgent))
			{
				return false;
			}

			Match match = chromiumVersion.Match(userAgent);

			if (!match.Success)
			{
				return false;
			}

			int majorVersion = int.Parse(match.Groups[1].Value);

			return majorVersion >= 51 && majorVersion < 67;
		}
	}
}
