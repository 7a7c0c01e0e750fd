using System;
using System.Text;

namespace ComponentSpace.SAML2.Data
{
	/// <summary> 
	/// The service provider specific session state that's persisted across HTTP requests.
	/// </summary> 
	[Serializable]
	internal class ServiceProviderSession : AbstractProviderSessionState
	{
        /// <summary>
        /// Log the state.
        /// </summary>
        public void Log(string sessionID)
        {
            if (!Utility.Diagnostics.VerboseEnabled)
            {
                return;
            }

            StringBuilder builder = new StringBuilder();

            builder.AppendFormat("Service provider session ({0}) state:", sessionID);

            if (!String.IsNullOrEmpty(ToString()))
            {
                builder.AppendLine();
                builder.Append(ToString());
            }

            Utility.Diagnostics.Verbose(builder.ToString());
        }
	}
}
