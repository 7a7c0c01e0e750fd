namespace ComponentSpace.Saml2.Middleware
{
    using System;
    using System.Collections.Generic;
    using ComponentSpace.Saml2.Assertions;
    using ComponentSpace.Saml2.Events;
    using ComponentSpace.Saml2.Protocols;
    using Microsoft.AspNetCore.Http;

    /// <summary>
    /// The SAML middleware events.
    /// </summary>
    public class SamlMiddlewareEvents : SamlIdentityProviderEvents
    {
        #region Public Events

        /// <summary>
        /// The delegate invoked to initiate single sign-on.
        /// </summary>
        /// <param name="context">The Http context.</param>
        /// <param name="partnerName">The partner name.</param>
        /// <param name="nameID">The SAML name identifier.</param>
        /// <param name="samlAttributes">The SAML attributes.</param>
        /// <param name="returnUrl">The return URL.</param>
        /// <param name="sloBinding">The SLO binding.</param>
        /// <param name="nameIDFormat">The name identifier format.</param>
        /// <returns>The updated parameters.</returns>
        public Func<HttpContext, string, string, IList<SamlAttribute>, string, string, string,
            (string partnerName, string nameID, IList<SamlAttribute> samlAttributes,
            string returnUrl, string sloBinding, string nameIDFormat)> OnInitiateSso { get; set; }

        /// <summary>
        /// The delegate invoked to send single sign-on.
        /// </summary>
        /// <param name="context">The Http context.</param>
        /// <param name="nameID">The SAML name identifier.</param>
        /// <param name="samlAttributes">The SAML attributes.</param>
        /// <param name="sloBinding">The SLO binding.</param>
        /// <param name="nameIDFormat">The name identifier format.</param>
        /// <returns>The updated parameters and an optional status.</returns>
        public Func<HttpContext, string, IList<SamlAttribute>, string, string,
            (string nameID, IList<SamlAttribute> samlAttributes,
            string sloBinding, string nameIDFormat, Status status)> OnSendSso { get; set; }

        /// <summary>
        /// The delegate invoked to initiate single logout.
        /// </summary>
        /// <param name="context">The Http context.</param>
        /// <param name="partnerName">The partner name.</param>
        /// <param name="relayState">The relay state.</param>
        /// <returns>The updated parameters.</returns>
        public Func<HttpContext, string, string,
            (string partnerName, string relayState)> OnInitiateSlo { get; set; }

        /// <summary>
        /// The delegate invoked to send single logout.
        /// </summary>
        /// <param name="context">The Http context.</param>
        /// <param name="partnerName">The partner name.</param>
        /// <returns>The updated partner name.</returns>
        public Func<HttpContext, string, string> OnSendSlo { get; set; }

        /// <summary>
        /// The delegate invoked when an error occurs.
        /// </summary>
        /// <param name="context">The Http context.</param>
        /// <param name="exception">The exception.</param>
        /// <returns>true if the error has been handled; otherwise, false.</returns>
        /// <remarks>The delegate should return true if the error has been handled and no further error processing is required.</remarks>
        public Func<HttpContext, Exception, bool> OnError { get; set; }

        #endregion
    }
}
