/*
 * Holds one message as an XML element together with an arbitrary caller-supplied object;
 * HTTPArtifactStateCache stores this object under an artifact's string. It is a plain mutable
 * holder with no checks, and nulls are accepted.
 */
using System;
using System.Xml;

namespace ComponentSpace.SAML2.Bindings
{
    /// <summary>
    /// Encapsulates the state of an artifact to be stored in a cache.
    /// </summary>
    public class HTTPArtifactState
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the HTTPArtifactState class.
        /// </summary>
        public HTTPArtifactState()
        {
        }

        /// <summary>
        /// Initializes a new instance of the HTTPArtifactState class.
        /// </summary>
        /// <param name="samlMessage">The SAML message.</param>
        /// <param name="additionalState">The additional state.</param>
        public HTTPArtifactState(XmlElement samlMessage, object additionalState)
        {
            this.samlMessage = samlMessage;
            this.additionalState = additionalState;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the SAML message.
        /// </summary>
        public XmlElement SAMLMessage
        {
            get { return samlMessage; }
            set { samlMessage = value; }
        }

        /// <summary>
        /// Gets or sets the additional state.
        /// </summary>
        public Object AdditionalState
        {
            get { return additionalState; }
            set { additionalState = value; }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Set by the two-argument constructor or by the properties; the parameterless constructor
        /// leaves both fields null until they are assigned. Values are kept by reference.
        /// </summary>
        private XmlElement samlMessage;
        private Object additionalState;
        #endregion
    }
}
