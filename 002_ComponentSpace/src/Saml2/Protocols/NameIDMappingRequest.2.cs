/*
 * Converts a request that asks for one identifier to be mapped to another between an in-memory
 * object and its XML element. The XML constructor fills up to four fields from the element's
 * direct children. ToXml writes them back after the base type has written its part. The properties
 * read and replace the same fields with no validation. The parameterless ToXml builds its own
 * document, while the overload that takes a document leaves attaching the element to the caller.
 */
using System;
using System.Xml;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Protocols
{
    /// <summary>
    /// Represents the SAML2 NameIDMappingRequest.
    /// </summary>
    public class NameIDMappingRequest : RequestAbstractType
    {
        /// <summary>
        /// A null field means the child is absent; ToXml writes only the fields that are set, and
        /// nothing requires exactly one of the three identifier fields.
        /// </summary>
        private BaseID baseID;
        private NameID nameID;
        private EncryptedID encryptedID;
        private NameIDPolicy nameIDPolicy;

        /// <summary>
        /// Indicates whether the XML is a valid NameIDMappingRequest XML.
        /// </summary>
        /// <param name="xmlElement">The NameIDMappingRequest XML.</param>
        public static bool IsValid(XmlElement xmlElement)
        {
            // Matches on exact local name and namespace only; a different prefix still passes,
            // while a different letter case fails.
            return xmlElement.LocalName.Equals("NameIDMappingRequest") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
        }

        /// <summary>
        /// Initializes a new instance of the NameIDMappingRequest class.
        /// </summary>
        public NameIDMappingRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the NameIDMappingRequest class from its XML.
        /// </summary>
        /// <param name="xmlElement">The request XML.</param>
        public NameIDMappingRequest(XmlElement xmlElement) : base(xmlElement)
        {
            // This check runs after the base constructor has already processed the element.
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not a NameIDMappingRequest.");
            }

            // Walks direct children only; non-element nodes are ignored by the type test below.
            foreach (XmlNode node in xmlElement.ChildNodes)
            {
                if (node is XmlElement)
                {
                    XmlElement childElement = (XmlElement)node;

                    // Tests run in this order and the first match wins; unrecognised children are
                    // ignored, and a repeated kind keeps its last occurrence.
                    if (BaseID.IsValid(childElement))
                    {
                        baseID = new BaseID(childElement);
                    }
                    else if (NameID.IsValid(childElement))
                    {
                        nameID = new NameID(childElement);
                    }
                    else if (EncryptedID.IsValid(childElement))
                    {
                        encryptedID = new EncryptedID(childElement);
                    }
                    else if (Protocols.NameIDPolicy.IsValid(childElement))
                    {
                        nameIDPolicy = new NameIDPolicy(childElement);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the BaseID.
        /// </summary>
        public BaseID BaseID
        {
            get { return baseID; }
            set { baseID = value; }
        }

        /// <summary>
        /// Gets or sets the NameID.
        /// </summary>
        public NameID NameID
        {
            get { return nameID; }
            set { nameID = value; }
        }

        /// <summary>
        /// Gets or sets the encrypted identifier.
        /// </summary>
        public EncryptedID EncryptedID
        {
            get { return encryptedID; }
            set { encryptedID = value; }
        }

        /// <summary>
        /// Gets or sets the NameIDPolicy.
        /// </summary>
        public NameIDPolicy NameIDPolicy
        {
            get { return nameIDPolicy; }
            set { nameIDPolicy = value; }
        }

        /// <summary>
        /// Get the XML representation of the NameIDMappingRequest XML.
        /// </summary>
        /// <returns>A XmlElement of the NameIDMappingRequest XML.</returns>
        public XmlElement ToXml()
        {
            // A new document is created per call, and the element is made its root before being
            // returned.
            XmlDocument xmlDocument = Xml.CreateDocument();
            XmlElement xmlElement = ToXml(xmlDocument);
            xmlDocument.AppendChild(xmlElement);

            return xmlElement;
        }

        /// <summary>
        /// Get the XML representation of the NameIDMappingRequest XML in the context of another XmlDocument.
        /// </summary>
        /// <returns>A XmlElement of the NameIDMappingRequest XML.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            // The caller's document owns the new element, but the element stays detached until the
            // caller appends it.
            XmlElement xmlElement = xmlDocument.CreateElement(
                                           "samlp", "NameIDMappingRequest", "urn:oasis:names:tc:SAML:2.0:protocol");
            // The base type's part is written first, so it precedes the identifier and policy
            // children.
            base.ToXml(xmlElement);

            // The output order is fixed as BaseID, NameID, EncryptedID, NameIDPolicy, independent
            // of the order in which the children were parsed.
            if (baseID != null)
            {
                xmlElement.AppendChild(baseID.ToXml(xmlDocument));
            }

            if (nameID != null)
            {
                xmlElement.AppendChild(nameID.ToXml(xmlDocument));
            }

            if (encryptedID != null)
            {
                xmlElement.AppendChild(encryptedID.ToXml(xmlDocument));
            }

            if (nameIDPolicy != null)
            {
                xmlElement.AppendChild(nameIDPolicy.ToXml(xmlDocument));
            }

            return xmlElement;
        }

        /// <summary>
        /// Serialize to a string.
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            // Each call rebuilds the XML from the current fields.
            return ToXml().OuterXml;
        }
    }
}
