using System;
using System.Text;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Bindings.Redirect
{
	/// <summary>
	/// A simple representation of a SAML redirect URL that is used when building and parsing.
	/// </summary>
	internal class HttpRedirectUrl
	{
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public HttpRedirectUrl()
		{
		}

		/// <summary>
		/// Initializes from the specified URL.
		/// </summary>
		/// <param name="url">The URL.</param>
		public void FromString(string url)
		{
			IsResponse = false;

			Message = GetParameterValue(url, QueryNames.SAMLRequest);
			url = RemoveParameter(url, QueryNames.SAMLRequest);

			if (string.IsNullOrEmpty(Message))
			{
				Message = GetParameterValue(url, QueryNames.SAMLResponse);
				url = RemoveParameter(url, QueryNames.SAMLResponse);

				IsResponse = !string.IsNullOrEmpty(Message);
			}

			RelayState = GetParameterValue(url, QueryNames.RelayState); 
			url = RemoveParameter(url, QueryNames.RelayState); 

			SignatureAlgorithm = GetParameterValue(url, QueryNames.SigAlg); 
			url = RemoveParameter(url, QueryNames.SigAlg); 

			Signature = GetParameterValue(url, QueryNames.Signature); 
			url = RemoveParameter(url, QueryNames.Signature); 

			BaseUrl = url;
		}

		/// <summary>
		/// Gets or sets whether to URL decode when parsing.
		/// </summary>
		public bool UrlDecode {get; set;} = true;

		/// <summary>
		/// Gets or sets whether to provide URL encoding when building.
		/// </summary>
		public bool UrlEncode {get; set;} = true;

		/// <summary>
		/// Gets or sets the base URL.
		/// </summary>
		public string BaseUrl {get; set;}

		/// <summary>
		/// Gets or sets the message.
		/// </summary>
		public string Message {get; set;}

		/// <summary>
		/// Get or sets whether the message is a response.
		/// </summary>
		public bool IsResponse {get; set;}

		/// <summary>
		/// Gets or sets the relay state.
		/// </summary>
		public string RelayState {get; set;}

		/// <summary>
		/// Gets or sets the signature algorithm.
		/// </summary>
		public string SignatureAlgorithm {get; set;}

		/// <summary>
		/// Gets or sets the signature.
		/// </summary>
		public string Signature {get; set;}

		/// <summary>
		/// Returns the URL as a string.
		/// </summary>
		/// <returns>A string representation of the URL.</returns>
		public override string ToString()
		{
			var buffer = new StringBuilder();

			string messageName = IsResponse ? QueryNames.SAMLResponse : QueryNames.SAMLRequest;
			buffer.Append($"{messageName}={EncodeParameterValue(Message)}");

			if (!string.IsNullOrEmpty(RelayState))
				buffer.Append($"&{QueryNames.RelayState}={EncodeParameterValue(RelayState)}");

			if (!string.IsNullOrEmpty(SignatureAlgorithm))
				buffer.Append($"&{QueryNames.SigAlg}={EncodeParameterValue(SignatureAlgorithm)}");

			if (!string.IsNullOrEmpty(Signature))
				buffer.Append($"&{QueryNames.Signature}={EncodeParameterValue(Signature)}");

			string url = buffer.ToString();

			if (!string.IsNullOrEmpty(BaseUrl))
			{
				char separator = BaseUrl.Contains('?') ? '&' : '?';

				buffer = new StringBuilder();
				buffer.Append(BaseUrl);
				buffer.Append(separator);
				buffer.Append(url);
				url = buffer.ToString();
			}

			return url;
		}

		/// <summary>
		/// Gets the parameter value.
		/// </summary>
		/// <param name="url">The URL containing the parameter.</param>
		/// <param name="parameterName">The parameter name.</param>
		/// <returns>The parameter value.</returns>
		private string GetParameterValue(string url, string parameterName)
		{
			string parameterValue = ParameterString.GetParameterValue(url, parameterName);

			if (string.IsNullOrEmpty(parameterValue))
				return parameterValue;

			if (UrlDecode)
				parameterValue = ParameterString.DecodeParameterValue(parameterValue);

			return parameterValue;
		}

		/// <summary>
		/// Removes the parameter.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="parameterName">The parameter name.</param>
		/// <returns>The adjusted URL.</returns>
		private string RemoveParameter(string url, string parameterName)
		{
			return UrlParameterString.RemoveParameter(url, parameterName);
		}

		/// <summary>
		/// Encodes the parameter value.
		/// </summary>
		/// <param name="parameterValue">The parameter value.</param>
		/// <returns>The encoded parameter value.</returns>
		private string EncodeParameterValue(string parameterValue)
		{
			if (UrlEncode)
				parameterValue = ParameterString.EncodeParameterValue(parameterValue);

			return parameterValue;
		}

		/// <summary>
		/// The query names.
		/// </summary>
		public static class QueryNames
		{
			/// <summary>
			/// The SAML request.
			/// </summary>
			public const string SAMLRequest = "SAMLRequest";

			/// <summary>
			/// The SAML response.
			/// </summary>
			public const string SAMLResponse = "SAMLResponse";

			/// <summary>
			/// The relay state.
			/// </summary>
			public const string RelayState = "RelayState";

			/// <summary>
			/// The signing algorithm.
			/// </summary>
			public const string SigAlg = "SigAlg";

			/// <summary>
			/// The signature.
			/// </summary>
			public const string Signature = "Signature";
		}
	}
}
