/*
 * Converts a request to change or end a federated identifier between an in-memory object and its
 * XML element. Reading walks the element's direct children once and fills one field per recognised
 * child kind. Writing creates the root element, lets the base type add its part, then appends each
 * field that is set, in a fixed order. The fields are state shared by the XML constructor, the
 * properties and both ToXml overloads, and no step checks which combination of them is set.
 */
using System.Xml;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Protocols
{
    /// <summary>
    /// Represents the SAML2 ManageNameIDRequest.
    /// </summary>
    public class ManageNameIDRequest : RequestAbstractType
    {
        /// <summary>
        /// Each field starts null, and null means the matching child element is absent; both
        /// reading and writing rely on that.
        /// </summary>
        private NameID nameID;
        private EncryptedID encryptedID;
        private NewID newID;
        private NewEncryptedID newEncryptedID;
        private Terminate terminate;

        /// <summary>
        /// Indicates whether the XML is a valid ManageNameIDRequest XML.
        /// </summary>
        /// <param name="xmlElement">The ManageNameIDRequest XML.</param>
        public static bool IsValid(XmlElement xmlElement)
        {
            // Local name and namespace are compared with case-sensitive string equality, so the
            // prefix does not matter: any prefix bound to the protocol namespace passes. A null
            // element throws before any comparison.
            return xmlElement.LocalName.Equals("ManageNameIDRequest") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
        }

        /// <summary>
        /// Initializes a new instance of the ManageNameIDRequest class.
        /// </summary>
        public ManageNameIDRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ManageNameIDRequest class from its XML.
        /// </summary>
        /// <param name="xmlElement">The request XML.</param>
        public ManageNameIDRequest(XmlElement xmlElement) : base(xmlElement)
        {
            // The base constructor has already run on the element by the time a wrong element is
            // rejected here, so any exception it throws surfaces first.
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not a ManageNameIDRequest.");
            }

            // Only direct children are read; deeper descendants are left to each child type's own
            // constructor.
            foreach (XmlNode node in xmlElement.ChildNodes)
            {
                // Text, whitespace and comment nodes are skipped.
                if (node is XmlElement)
                {
                    XmlElement childElement = (XmlElement)node;

                    // The first matching test wins, and elements that match none are dropped
                    // silently. If a kind appears twice, the later one overwrites the earlier, so
                    // two NameID children leave only the second.
                    if (NameID.IsValid(childElement))
                    {
                        nameID = new NameID(childElement);
                    }
                    else if (EncryptedID.IsValid(childElement))
                    {
                        encryptedID = new EncryptedID(childElement);
                    }
                    else if (Protocols.NewID.IsValid(childElement))
                    {
                        newID = new NewID(childElement);
                    }
                    else if (NewEncryptedID.IsValid(childElement))
                    {
                        newEncryptedID = new NewEncryptedID(childElement);
                    }
                    else if (Protocols.Terminate.IsValid(childElement))
                    {
                        terminate = new Terminate(childElement);
                    }
                }
            }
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
        /// Gets or sets the new identifier.
        /// </summary>
        public NewID NewID
        {
            get { return newID; }
            set { newID = value; }
        }

        /// <summary>
        /// Gets or sets the new encrypted identifier.
        /// </summary>
        public NewEncryptedID NewEncryptedID
        {
            get { return newEncryptedID; }
            set { newEncryptedID = value; }
        }

        /// <summary>
        /// Gets or sets the termination.
        /// </summary>
        public Terminate Terminate
        {
            get { return terminate; }
            set { terminate = value; }
        }

        /// <summary>
        /// Get the XML representation of the ManageNameIDRequest XML.
        /// </summary>
        /// <returns>A XmlElement of the ManageNameIDRequest XML.</returns>
        public XmlElement ToXml()
        {
            // Builds a new standalone document on each call and makes the element its root, so the
            // element has an owning document and a complete OuterXml.
            XmlDocument xmlDocument = Xml.CreateDocument();
            XmlElement xmlElement = ToXml(xmlDocument);
            xmlDocument.AppendChild(xmlElement);

            return xmlElement;
        }

        /// <summary>
        /// Get the XML representation of the ManageNameIDRequest XML in the context of another XmlDocument.
        /// </summary>
        /// <returns>A XmlElement of the ManageNameIDRequest XML.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            // The element is created in the caller's document but not attached to it; the caller
            // must append it, which lets the request sit inside a larger document.
            XmlElement xmlElement = xmlDocument.CreateElement(
                                           "samlp", "ManageNameIDRequest", "urn:oasis:names:tc:SAML:2.0:protocol");
            // Runs before the children below are appended, so anything the base type appends comes
            // before them.
            base.ToXml(xmlElement);

            // Children are written in this fixed order whatever order they were read in; for
            // example, a parsed Terminate followed by a NameID is written as NameID, then
            // Terminate.
            if (nameID != null)
            {
                xmlElement.AppendChild(nameID.ToXml(xmlDocument));
            }

            if (encryptedID != null)
            {
                xmlElement.AppendChild(encryptedID.ToXml(xmlDocument));
            }

            if (newID != null)
            {
                xmlElement.AppendChild(newID.ToXml(xmlDocument));
            }

            if (newEncryptedID != null)
            {
                xmlElement.AppendChild(newEncryptedID.ToXml(xmlDocument));
            }

            if (terminate != null)
            {
                xmlElement.AppendChild(terminate.ToXml(xmlDocument));
            }

            return xmlElement;
        }

        /// <summary>
        /// Serialize to a string.
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            // Serialises a fresh document on every call with nothing cached, so property changes
            // show up in the next result.
            return ToXml().OuterXml;
        }
    }
}
