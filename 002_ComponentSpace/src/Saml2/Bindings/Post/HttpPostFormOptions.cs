using System.Collections;
using System.Collections.Generic;

namespace ComponentSpace.Saml2.Bindings.Post
{
	/// <summary>
	/// The HTTP POST form options.
	/// </summary>
	public class HttpPostFormOptions
	{
		/// <summary>
		/// The content security policy option.
		/// </summary>
		public enum ContentSecurityPolicyOption
		{
			/// <summary>
			/// No option.
			/// </summary>
			None,

			/// <summary>
			/// Nonce.
			/// </summary>
			Nonce,

			/// <summary>
			/// Hash.
			/// </summary>
			Hash,

			/// <summary>
			/// Self.
			/// </summary>
			Self
		}

		/// <summary>
		/// Gets or sets the string displayed when JavaScript is disabled.
		/// </summary>
		/// <example>
		/// The page will now redirect. If your browser doesn't redirect within 10 seconds, please press the Continue button.
		/// </example>
		public string DisplayMessage {get; set;}

		/// <summary>
		/// The template for the form.
		/// </summary>
		public string FormTemplate {get; set;} =
			@"
<html>
  <body>
    <noscript>
      <p>
        Since your browser doesn't support JavaScript, you must press the Continue button to proceed.
      </p>
    </noscript>
    {displayMessage}
    <form id=""samlform"" action=""{url}"" method=""post"" target=""{target}"">
      <div>
        {hiddenFormVariables}
      </div>
      <noscript>
        <div>
          <input type=""submit"" value=""Continue""/>
        </div>
      </noscript>
    </form>
  </body>
  {javaScript}
</html>
";

		/// <summary>
		/// The JavaScript that automatically submits the form.
		/// </summary>
		public string JavaScript { get; set; } = @"
<script>
  function submitForm() {
    document.forms.samlform.submit();
  }

  if (document.readyState === ""loading"") {
    document.addEventListener(""DOMContentLoaded"", submitForm);
  } else {
    submitForm();
  }
</script>
";

		/// <summary>
		/// Gets or sets the target. 
		/// </summary>
		/// <example>
		/// The default target is _self.
		/// </example>
		public string Target {get; set;} = "_self";

		/// <summary>
		/// Gets or sets the hidden form variable template.
		/// </summary>
		public string HiddenFormVariableTemplate { get; set; } =
			@"<input type=""hidden"" name=""{name}"" value=""{value}""/>";

		/// <summary>
		/// Gets or sets other form variables
		/// </summary>
		/// <example>
		/// A Func that returns name/value pairs of form variables other than SAMLRequest, SAMLResponse and RelayState.
		/// </example>
		public System.Func<IDictionary<string, string>> OtherFormVariables { get; set; }

		/// <summary>
		/// Gets or sets the content security policy option.
		/// </summary>
		public ContentSecurityPolicyOption ContentSecurityPolicy { get; set; } = ContentSecurityPolicyOption.None;
	}
}
