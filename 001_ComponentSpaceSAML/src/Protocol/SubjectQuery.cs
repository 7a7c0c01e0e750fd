/*
 * Base for SAML subject queries, holding one Subject read from an element's children or set
 * directly.
 */
using System.Xml;
using ComponentSpace.SAML.Assertions;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Abstract class representing a SAML subject query.
	/// </summary>
	public abstract class SubjectQuery : IQuery
	{
		private Subject subject;

		public SubjectQuery()
		{
		}

		public SubjectQuery(Subject subject)
		{
			this.subject = subject;
		}

		/// <summary>
		/// No name or namespace check is made on the element itself; any non-Subject child is
		/// ignored, and the last Subject child wins.
		/// </summary>
		public SubjectQuery(XmlElement xmlElement)
		{
			foreach (XmlNode xmlChildNode in xmlElement.ChildNodes)
			{
				XmlElement xmlChildElement = xmlChildNode as XmlElement;

				if (xmlChildElement == null)
					continue;

				if (Subject.IsValid(xmlChildElement))
					subject = new Subject(xmlChildElement);
			}
		}

		public Subject Subject
		{
			get { return subject; }
			set { subject = value; }
		}

		/// <summary>
		/// Returns the bare Subject element, not a query element, or null when no subject is set.
		/// </summary>
		public virtual XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = null;

			if (subject != null)
				xmlElement = subject.ToXml(xmlDocument);

			return xmlElement;
		}
	}
}
