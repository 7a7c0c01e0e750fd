namespace ComponentSpace.Saml2.Bindings.Post
{
	/// <summary>
	/// Define the HTTP POST Form functionality.
	/// </summary>
	public interface IHttpPostForm
	{
		/// <summary>
		/// Create the HTTP POST Binding form.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="messageFormVariableName">The message form variable name.</param>
		/// <param name="messageFormVariableValue">The message form variable value.</param>
		/// <param name="relayStateFormVariableName">The optional relay state form variable name.</param>
		/// <param name="relayStateFormVariableValue">The optional relay state form variable value.</param>
		/// <returns>The HTTP POST Binding form content.</returns>
		public HttpPostFormContent Create(string url,
			string messageFormVariableName, string messageFormVariableValue,
			string? relayStateFormVariableName = null, string? relayStateFormVariableValue = null);
	}
}
