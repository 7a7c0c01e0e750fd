using System;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Data
{
    /// <summary>
    /// Class that implements an HTTP Session state store.
    /// </summary>
    public class HttpSSOSessionStore : AbstractSSOSessionStore
    {
        /// <summary>
        /// Construct an HTTP Session state store.
        /// </summary>
        public HttpSSOSessionStore()
        {
			SessionIDDelegates.SessionIDDelegate = new SessionIDDelegate(SessionIDDelegates.GetSessionIDFromHttpSessionState);
        }

        /// <summary>
        /// Load the session state.
        /// </summary>
        public override object Load(Type type)
        {
			string id = CreateSessionIDForType(type);

			return SAML.GetHttpSessionState()[id];
        }

        /// <summary>
        /// Save the session state.
        /// </summary>
        public override void Save(object ssoSession)
        {
			string id = CreateSessionIDForType(ssoSession.GetType());

			SAML.GetHttpSessionState()[id] = ssoSession;
        }

        /// <summary>
        /// Delete the session state.
        /// </summary>
        public override void Delete(Type type)
		{
			string id = CreateSessionIDForType(type);

			SAML.GetHttpSessionState().Remove(id);
		}
	}
}
