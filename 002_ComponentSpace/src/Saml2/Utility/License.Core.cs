using System;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Utility
{
	/// <summary>
	/// The license of the SAML library.
	/// No license is installed, so the library is not licensed and the license check refuses every use.
	/// </summary>
	public class License : ILicense
	{
		/// <summary>
		/// Gets the license name.
		/// </summary>
		/// <value>
		/// The license name.
		/// </value>
		public string Name => "Unlicensed";

		/// <summary>
		/// Gets the version.
		/// </summary>
		/// <value>
		/// The version of the SAML library.
		/// </value>
		public Version Version => typeof(License).Assembly.GetName().Version;

		/// <summary>
		/// Returns whether the license is valid.
		/// </summary>
		/// <value>
		/// False, as no license is installed.
		/// </value>
		public bool IsLicensed => false;

		/// <summary>
		/// Gets the expiry date.
		/// </summary>
		/// <value>
		/// <see cref="DateTime.MinValue"/>, as no license is installed.
		/// </value>
		public DateTime Expires => DateTime.MinValue;

		/// <summary>
		/// Checks the license.
		/// </summary>
		/// <exception cref="SamlLicenseException">The SAML library is not licensed.</exception>
		public static void Check()
		{
			var license = new License();

			if (!license.IsLicensed)
			{
				throw new SamlLicenseException($"The SAML library version {license.Version} is not licensed.");
			}
		}
	}
}
