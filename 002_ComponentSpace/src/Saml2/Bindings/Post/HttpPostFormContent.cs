using System.Collections;
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;

namespace ComponentSpace.Saml2.Bindings.Post
{
	/// <summary>
	/// The content of an HTML form.
	/// </summary>
	public class HttpPostFormContent
	{
		/// <summary>
		/// The HTML form.
		/// </summary>
		public string HtmlForm {get; set;}

		/// <summary>
		/// The HTTP headers.
		/// </summary>
		public IDictionary<string, StringValues> HttpHeaders {get; set;} = new Dictionary<string, StringValues>();
	}
}
