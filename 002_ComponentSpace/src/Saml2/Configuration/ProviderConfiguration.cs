using Newtonsoft.Json;

namespace ComponentSpace.Saml2.Configuration
{
	/// <summary>
	/// Represents the provider configuration base class.
	/// </summary>
	public abstract class ProviderConfiguration : Entity
    {
		/// <summary>
		/// The unique provider name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The provider description.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// The local certificates.
		/// </summary>
		public System.Collections.Generic.IList<Certificate> LocalCertificates { get; set; }
    }
}
