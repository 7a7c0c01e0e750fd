/*
 * Models a SAML 1.0 protocol Status element as up to three optional parts, a StatusCode, a
 * StatusMessage and a StatusDetail, each read from and written to XML by its own class. The
 * XmlElement constructor checks the element's name and namespace, then walks its child elements
 * and hands each recognised one to the matching class's constructor. ToXml does the reverse,
 * asking each part that is present to build its own element in the target document. IsSuccess
 * inspects only the top-level code.
 */
using System.Xml;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Class representing a SAML request/response status.
    /// 
    /// <para>
    /// The <c>StatusCode</c> element contains one or more nested <c>StatusCode</c> elements that represent error codes at
    /// lower levels. For example, the <c>Requester</c> error could be further clarified with a nested code reflecting an invalid
    /// assertion handle or a refusal to return results. Similarly, the <c>Responder</c> error could be further clarified with a
    /// nested code reflecting a failure of an authentication authority or support for an unknown authority.
    /// </para>
    /// 
    /// <para>
    /// A Response MUST include at least one <c>Status</c> element. When the status code is <c>Success</c>, there MAY be additional codes
    /// present in a nested <c>Status</c> element that provide additional information indicating how a request was fulfilled. An
    /// example might be an assertion was fulfilled either by returning cached assertions or by performing a stepup
    /// authentication. When the response contains more than one <c>Assertion</c> element and the <c>Status</c> code is <c>Success</c>, the
    /// inclusion of additional information is <b>REQUIRED</b> that indicates the status of each assertion, since a response can have
    /// a mixture of assertions with different levels of authentication status. When the response status code is
    /// requester or responder, there MAY be more detailed codes provided in a nested <c>Status</c> element.
    /// </para>
    /// 
    /// <para>
    /// The list of top-level status codes spans the functional requirements of the protocol and is
    /// expected to change only be being restricted or reduced. To promote and enhance interoperability, additional gradations in
    /// the form of nested codes is expected. Examples of second-level Responder codes might be:
    /// </para>
    /// 
    /// <code>
    /// &lt;samlp:Status> 
    ///    &lt;samlp:StatusCode Value="samlp:Responder"> 
    ///        &lt;samlp:StatusCode Value="samlp:AuthorityMismatch"/> 
    ///    &lt;/samlp:StatusCode> 
    /// &lt;/samlp:Status> 
    /// </code>
    /// 
    /// <code>
    /// &lt;samlp:Status> 
    ///    &lt;samlp:StatusCode Value="samlp:Responder"> 
    ///        &lt;samlp:StatusCode Value="samlp:NoAuthenticationAuthority"/> 
    ///    &lt;/samlp:StatusCode> 
    ///    &lt;samlp:StatusMessage>urn:example:authorities:default&lt;/samlp:StatusMessage> 
    /// &lt;/samlp:Status> 
    /// </code>
    /// 
    /// <para>
    /// It is RECOMMENDED that Requesters be prepared to deal with error code values that have not been defined in SAML by treating
    /// them as equivalent to the parent status code.
    /// </para>
    /// 
    /// <para>
    /// The <c>StatusMessage</c> element can contain text that is intended to be displayed to a human. The <c>StatusDetail</c> element can contain
    /// additional information that is to be processed by machine. Possible uses of this element might be to indicate a preference of
    /// requesting subjects to other relying parties or to request a richer community to provide a requested service to a less rich one.
    /// The SAML schema does not mandate the element contents.
    /// </para>
	/// </summary>
	public class Status
	{
		/// <summary>
		/// Matches on local name and namespace URI only, so any prefix is accepted: samlp:Status
		/// and p:Status both pass when bound to the SAML 1.0 protocol namespace, while a Status in
		/// another namespace fails.
		/// </summary>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("Status") &&
				   xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:protocol");
		}

		/// <summary>
		/// Each part may stay null; the parameterless constructor leaves all three null, and the
		/// string constructors set only the code, or the code and the message.
		/// </summary>
		private StatusCode statusCode;
		private StatusMessage statusMessage;
		private StatusDetail statusDetail;

		public Status()
		{
		}

		public Status(string code)
		{
			statusCode = new StatusCode(code);
		}

		public Status(string code, string message)
		{
			statusCode = new StatusCode(code);
			statusMessage = new StatusMessage(message);
		}

		/// <summary>
		/// Text, comment and whitespace nodes are skipped, and child elements of any other type are
		/// ignored without error. If a part appears more than once, the last one read replaces the
		/// earlier ones; a Status with no StatusCode child leaves statusCode null.
		/// </summary>
		public Status(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a status.");

			foreach (XmlNode xmlChildNode in xmlElement.ChildNodes)
			{
				XmlElement xmlChildElement = xmlChildNode as XmlElement;

				if (xmlChildElement == null)
					continue;

				if (StatusCode.IsValid(xmlChildElement))
					statusCode = new StatusCode(xmlChildElement);
				else if (StatusMessage.IsValid(xmlChildElement))
					statusMessage = new StatusMessage(xmlChildElement);
				else if (StatusDetail.IsValid(xmlChildElement))
					statusDetail = new StatusDetail(xmlChildElement);
			}
		}

		public StatusCode StatusCode
		{
			get { return statusCode; }
			set { statusCode = value; }
		}

		public StatusMessage StatusMessage
		{
			get { return statusMessage; }
			set { statusMessage = value; }
		}

		public StatusDetail StatusDetail
		{
			get { return statusDetail; }
			set { statusDetail = value; }
		}

		/// <summary>
		/// Compares the unqualified code with Codes.Success, so a code parsed from
		/// Value="samlp:Success" matches because StatusCode strips everything up to the first
		/// colon, whereas a code set directly as "samlp:Success" does not. Nested subordinate codes
		/// are not consulted, and a missing code counts as failure.
		/// </summary>
		public bool IsSuccess()
		{
			if (statusCode == null)
				return false;

			return statusCode.Code == StatusCode.Codes.Success;
		}

		/// <summary>
		/// Children are written in the fixed order code, message, detail, whatever order they were
		/// assigned in, and any null part is left out. The new element is not attached to
		/// xmlDocument, so the caller must append it.
		/// </summary>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("samlp", "Status", "urn:oasis:names:tc:SAML:1.0:protocol");

			if (statusCode != null)
				xmlElement.AppendChild(statusCode.ToXml(xmlDocument));

			if (statusMessage != null)
				xmlElement.AppendChild(statusMessage.ToXml(xmlDocument));

			if (statusDetail != null)
				xmlElement.AppendChild(statusDetail.ToXml(xmlDocument));

			return xmlElement;
		}
	}
}
