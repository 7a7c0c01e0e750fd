/*
 * Adds a Subject to the shared request data, reading it from XML and writing it after the base
 * request parts.
 */
using System.Xml;

using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Assertions;

namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The SubjectQueryAbstractType class describes a SAML 2.0 SubjectQueryAbstractType element.
    /// </summary>
    public abstract class SubjectQueryAbstractType : RequestAbstractType
    {
        public Subject Subject { get; set; }

        public SubjectQueryAbstractType()
        {
        }

        /// <summary>
        /// Implicitly calls the base default constructor, so the license check, random ID, version
        /// and issue time are still set.
        /// </summary>
        public SubjectQueryAbstractType(Subject subject)
        {
            Subject = subject;
        }

        public SubjectQueryAbstractType(XmlElement xmlElement)
            : base(xmlElement)
        {
            XmlElement[] childXmlElements = xmlElement.GetChildElements().ToArray();

            // Scans the children again after the base constructor has done so; only Subject is
            // read here, and the last one wins.
            foreach (XmlElement childXmlElement in childXmlElements)
            {
                if (Subject.IsValid(childXmlElement))
                    Subject = new Subject(childXmlElement);
            }
        }

        public override void ToXml(XmlElement xmlElement)
        {
            base.ToXml(xmlElement);

            xmlElement.AddChild(Subject?.ToXml(xmlElement.OwnerDocument));
        }
    }
}
