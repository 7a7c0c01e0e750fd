using System;
using System.Net;
using System.Text;
using Microsoft.Extensions.Options;
using static ComponentSpace.Saml2.Bindings.Post.HttpPostFormOptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Bindings.Post
{
	/// <summary>
	/// Implements an HTTP Post form.
	/// </summary>
	public class HttpPostForm : IHttpPostForm
	{
		private readonly HttpPostFormOptions httpPostFormOptions;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="httpPostFormOptions">The HTTP POST form options.</param>
		public HttpPostForm(IOptionsMonitor<HttpPostFormOptions> httpPostFormOptions)
		{
			this.httpPostFormOptions = httpPostFormOptions.CurrentValue;
		}

		/// <summary>
		/// Creates an HTML Post form.
		/// </summary>
		/// <param name="url">The form URL.</param>
		/// <param name="messageFormVariableName">The request/response form variable name.</param>
		/// <param name="messageFormVariableValue">The base64-encoded request/response.</param>
		/// <param name="relayStateFormVariableName">The relay state form variable name.</param>
		/// <param name="relayStateFormVariableValue">The relay state.</param>
		/// <returns>The form content.</returns>
		public virtual HttpPostFormContent Create(string url, string messageFormVariableName, string messageFormVariableValue,
			string relayStateFormVariableName, string relayStateFormVariableValue)
		{
			var httpPostFormContent = new HttpPostFormContent
			{
				HtmlForm = CreateHtmlForm(url, messageFormVariableName, messageFormVariableValue,
					relayStateFormVariableName, relayStateFormVariableValue)
			};

			switch (httpPostFormOptions.ContentSecurityPolicy)
			{
				case ContentSecurityPolicyOption.Nonce:
					IncludeCspNonce(httpPostFormContent);
					break;

				case ContentSecurityPolicyOption.Hash:
					IncludeCspHash(httpPostFormContent);
					break;

				case ContentSecurityPolicyOption.Self:
					IncludeCspSelf(httpPostFormContent);
					break;

				case ContentSecurityPolicyOption.None:
					break;
			}

			return httpPostFormContent;
		}

		/// <summary>
		/// Creates an HTML form containing the message and relay state.
		/// </summary>
		/// <param name="url">The receiver's URL.</param>
		/// <param name="messageFormVariableName">The request/response form variable name.</param>
		/// <param name="messageFormVariableValue">The base64-encoded request/response.</param>
		/// <param name="relayStateFormVariableName">The relay state form variable name.</param>
		/// <param name="relayStateFormVariableValue">The relay state.</param>
		/// <returns>The form.</returns>
		private string CreateHtmlForm(string url, string messageFormVariableName, string messageFormVariableValue,
			string relayStateFormVariableName, string relayStateFormVariableValue)
		{
			var buffer = new StringBuilder();
		
			buffer.Append(CreateHiddenFormVariable(messageFormVariableName, messageFormVariableValue));

			if (!string.IsNullOrEmpty(relayStateFormVariableValue))
				buffer.Append(CreateHiddenFormVariable(relayStateFormVariableName, relayStateFormVariableValue));

			if (httpPostFormOptions.OtherFormVariables != null)
			{
				var otherFormVariables = httpPostFormOptions.OtherFormVariables();

				foreach (string formVariableName in otherFormVariables.Keys)
					buffer.Append(CreateHiddenFormVariable(formVariableName, otherFormVariables[formVariableName]));
			}

			string hiddenFormVariables = buffer.ToString();

			return httpPostFormOptions.FormTemplate
				.Replace(SubstitutionParameterNames.DisplayMessage, httpPostFormOptions.DisplayMessage)
				.Replace(SubstitutionParameterNames.Url, url)
				.Replace(SubstitutionParameterNames.Target, httpPostFormOptions.Target)
				.Replace(SubstitutionParameterNames.HiddenFormVariables, hiddenFormVariables)
				.Replace(SubstitutionParameterNames.JavaScript, httpPostFormOptions.JavaScript);
		}

		/// <summary>
		/// Create an HTML hidden form variable.
		/// </summary>
		/// <param name="formVariableName">The form variable name.</param>
		/// <param name="formVariableValue">The form variable value.</param>
		/// <returns>The HTML hidden form variable.</returns>
		private string CreateHiddenFormVariable(string formVariableName, string formVariableValue)
		{
			return httpPostFormOptions.HiddenFormVariableTemplate
				.Replace(SubstitutionParameterNames.Name, formVariableName)
				.Replace(SubstitutionParameterNames.Value, WebUtility.HtmlEncode(formVariableValue));
		}

		/// <summary>
		/// The HTML form inline script is allowed by the nonce source.
		/// </summary>
		/// <param name="httpPostFormContent">The HTTP POST form content.</param>
		private void IncludeCspNonce(HttpPostFormContent httpPostFormContent)
		{
			string nonce = RandomNumber.GenerateBase64UrlEncodedRandomString(32);

			httpPostFormContent.HtmlForm =
				httpPostFormContent.HtmlForm.Replace("<script>", "<script nonce=\"" + nonce + "\">");

			httpPostFormContent.HttpHeaders["Content-Security-Policy"] = "script-src 'nonce-" + nonce + "'";
		}

		/// <summary>
		/// The HTML form inline script is allowed by the hash source.
		/// </summary>
		/// <param name="httpPostFormContent">The HTTP POST form content.</param>
		private void IncludeCspHash(HttpPostFormContent httpPostFormContent)
		{
			string script = httpPostFormOptions.JavaScript.Trim();
			script = script.Replace("<script>", "");
			script = script.Replace("</script>", "");
			script = script.Replace("\r", ""); // line endings are platform dependent

			string hash = null;

			using (var sha256 = System.Security.Cryptography.SHA256.Create())
			{
				hash = Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(script)));
			}

			httpPostFormContent.HttpHeaders["Content-Security-Policy"] = "script-src 'sha256-" + hash + "'";
		}

		/// <summary>
		/// The HTML form's external resources from self.
		/// </summary>
		/// <param name="httpPostFormContent">The HTTP POST form content.</param>
		private void IncludeCspSelf(HttpPostFormContent httpPostFormContent)
		{
			httpPostFormContent.HttpHeaders["Content-Security-Policy"] = "script-src 'self'";
		}

		/// <summary>
		/// The substitution parameter names.
		/// </summary>
		private static class SubstitutionParameterNames
		{
			/// <summary>
			/// The display message.
			/// </summary>
			public const string DisplayMessage = "{displayMessage}";

			/// <summary>
			/// The URL.
			/// </summary>
			public const string Url = "{url}";

			/// <summary>
			/// The target.
			/// </summary>
			public const string Target = "{target}";

			/// <summary>
			/// The JavaScript.
			/// </summary>
			public const string JavaScript = "{javaScript}";

			/// <summary>
			/// The hidden form variables.
			/// </summary>
			public const string HiddenFormVariables = "{hiddenFormVariables}";

			/// <summary>
			/// The name.
			/// </summary>
			public const string Name = "{name}";

			/// <summary>
			/// The value.
			/// </summary>
			public const string Value = "{value}";
		}
	}
}
