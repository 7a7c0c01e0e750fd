namespace ComponentSpace.Saml2.Bindings;

/// <summary>
/// HTTP defaults
/// </summary>
internal static class Http
{
	/// <summary>
	/// Content types.
	/// </summary>
	public static class ContentTypes
	{
		/// <summary>
		/// Form URL encoded.
		/// </summary>
		public const string FormUrlEncoded = "application/x-www-form-urlencoded";

		/// <summary>
		/// Text HTML UTF-8.
		/// </summary>
		public const string TextHtmlUtf8 = "text/html; charset=utf-8";
	}

	/// <summary>
	/// Header names.
	/// </summary>
	public static class HeaderNames
	{
		/// <summary>
		/// Content type.
		/// </summary>
		public const string ContentType = "Content-Type";
	}
}
