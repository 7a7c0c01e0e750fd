namespace ComponentSpace.SAML2.Certificates
{
	/// <summary>
	/// Interface to represent a cached certificate loader to enable caching.
	/// </summary>
	public interface ICachedCertificateLoader : ICertificateLoader
	{
		/// <summary>
		/// Clear the cache.
		/// </summary>
		void Clear();
	}
}
