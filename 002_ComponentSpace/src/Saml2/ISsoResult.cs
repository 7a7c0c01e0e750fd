using ComponentSpace.Saml2.Assertions;
using System.Collections.Generic;

namespace ComponentSpace.Saml2
{
	/// <summary>
	/// Identity provider SSO result.
	/// </summary>
	public interface IIdpSsoResult
	{
		/// <summary>
		/// Gets the correlation ID.
		/// </summary>
		string CorrelationID { get; }

		/// <summary>
		/// Gets the partner name.
		/// </summary>
		string PartnerName { get; }

		/// <summary>
		/// Gets the SSO options.
		/// </summary>
		ISsoOptions SsoOptions { get; }
	}

	/// <summary>
	/// Service provider SSO result.
	/// </summary>
	public interface ISpSsoResult
	{
		#region Public Methods
		/// <summary>
		/// Gets the partner name.
		/// </summary>
		public string PartnerName { get; }

		/// <summary>
		/// Does the SSO result correlate to an initiated request?
		/// </summary>
		bool IsInResponseTo { get; }

		/// <summary>
		/// Gets the user ID.
		/// </summary>
		string UserID { get; }

		/// <summary>
		/// Gets the attributes.
		/// </summary>
		IList<SamlAttribute> Attributes { get; }

		/// <summary>
		/// Gets the name ID format.
		/// </summary>
		string NameIDFormat { get; }

		/// <summary>
		/// Gets the authentication context.
		/// </summary>
		string AuthnContext { get; }

		/// <summary>
		/// Gets the relay state.
		/// </summary>
		string RelayState { get; }
		#endregion
	}
}
