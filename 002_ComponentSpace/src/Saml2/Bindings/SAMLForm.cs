using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace ComponentSpace.SAML2.Bindings
{
	/// <summary>
	/// An HTML form that the browser submits by HTTP POST as soon as it is loaded, carrying hidden controls
	/// such as a SAML message or artifact and the relay state.
	/// </summary>
	internal class SAMLForm
	{
		#region Thread Static Properties

		/// <summary>
		/// The default HTML form target, the current frame.
		/// </summary>
		private const string defaultHTMLFormTarget = "_self";

		/// <summary>
		/// The default HTML form template. {target}, {actionURL} and {hiddenControls} are replaced by the
		/// form's target, action URL and hidden controls; the script submits the form.
		/// </summary>
		private const string defaultHTMLFormTemplate = @"<html>
  <body>
    <noscript>
      <p>
        Since your browser doesn't support JavaScript, you must press the Continue button to proceed.
      </p>
    </noscript>
    <form id=""samlform"" action=""{actionURL}"" method=""post"" target=""{target}"">
      <div>
{hiddenControls}
      </div>
      <noscript>
        <div>
          <input type=""submit"" value=""Continue""/>
        </div>
      </noscript>
    </form>
  </body>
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
</html>
";

		/// <summary>
		/// The HTTP header that declares the form's content type.
		/// </summary>
		private const string contentTypeHeaderName = "Content-Type";

		/// <summary>
		/// The form's content type.
		/// </summary>
		private const string contentType = "text/html; charset=utf-8";

		/// <summary>
		/// Matches the substitution parameters of the template.
		/// </summary>
		private static readonly Regex substitutionParameter = new Regex(@"\{(target|actionURL|hiddenControls)\}");

		[ThreadStatic]
		private static string htmlFormTarget;

		[ThreadStatic]
		private static string htmlFormTemplate;

		/// <summary>
		/// Gets or sets the HTML form target of the current thread. The default is "_self".
		/// </summary>
		public static string HTMLFormTarget
		{
			get { return htmlFormTarget ?? defaultHTMLFormTarget; }
			set { htmlFormTarget = value; }
		}

		/// <summary>
		/// Gets or sets the HTML form template of the current thread. {target}, {actionURL} and {hiddenControls}
		/// are replaced by the form's target, action URL and hidden controls. The default template submits the
		/// form with a script.
		/// </summary>
		public static string HTMLFormTemplate
		{
			get { return htmlFormTemplate ?? defaultHTMLFormTemplate; }
			set { htmlFormTemplate = value; }
		}

		#endregion

		/// <summary>
		/// The hidden controls, in the order added.
		/// </summary>
		private List<KeyValuePair<string, string>> hiddenControls = new List<KeyValuePair<string, string>>();

		/// <summary>
		/// Gets or sets the URL to which the form is posted.
		/// </summary>
		public string ActionURL { get; set; }

		/// <summary>
		/// Adds a hidden control.
		/// </summary>
		/// <param name="name">The control name.</param>
		/// <param name="value">The control value.</param>
		public void AddHiddenControl(string name, string value)
		{
			hiddenControls.Add(new KeyValuePair<string, string>(name, value));
		}

		/// <summary>
		/// Returns the HTML of the form.
		/// </summary>
		/// <returns>The HTML.</returns>
		public override string ToString()
		{
			StringBuilder controls = new StringBuilder();

			foreach (KeyValuePair<string, string> hiddenControl in hiddenControls)
			{
				controls.AppendFormat("        <input type=\"hidden\" name=\"{0}\" value=\"{1}\"/>",
					WebUtility.HtmlEncode(hiddenControl.Key), WebUtility.HtmlEncode(hiddenControl.Value));
				controls.AppendLine();
			}

			Dictionary<string, string> values = new Dictionary<string, string>();
			values["target"] = WebUtility.HtmlEncode(HTMLFormTarget);
			values["actionURL"] = WebUtility.HtmlEncode(ActionURL);
			values["hiddenControls"] = controls.ToString();

			return substitutionParameter.Replace(HTMLFormTemplate, match => values[match.Groups[1].Value]);
		}

		/// <summary>
		/// Writes the HTML of the form to the stream, UTF-8 encoded.
		/// </summary>
		/// <param name="stream">The stream.</param>
		public void Write(Stream stream)
		{
			byte[] bytes = new UTF8Encoding(false).GetBytes(ToString());

			stream.Write(bytes, 0, bytes.Length);
			stream.Flush();
		}

		/// <summary>
		/// Writes the form to the HTTP response.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		public void Write(HttpResponseBase httpResponse)
		{
			httpResponse.AddHeader(contentTypeHeaderName, contentType);
			Write(httpResponse.OutputStream);
		}

		/// <summary>
		/// Writes the form to the HTTP response.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		public void Write(HttpResponse httpResponse)
		{
			Write(new HttpResponseWrapper(httpResponse));
		}
	}
}
