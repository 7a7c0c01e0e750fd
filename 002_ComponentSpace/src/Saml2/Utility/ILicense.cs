using System;

namespace ComponentSpace.Saml2.Utility
{
	/// <summary>
	/// Interface for licenses.
	/// </summary>
	public interface ILicense
	{
		/// <summary>
		/// Gets the license name.
		/// </summary>
		/// <value>
		/// The license name.
		/// </value>
		string Name { get; }

		/// <summary>
		/// Gets the version.
		/// </summary>
		/// <value>
		/// The version.
		/// </value>
		Version Version { get; }

		/// <summary>
		/// Returns whether the license is valid.
		/// </summary>
		/// <value>
        /// True if licensed, otherwise false.
        /// </value>
		bool IsLicensed { get; }

		/// <summary>
		/// Gets the expiry date.
		/// </summary>
		DateTime Expires { get; }
	}
}
