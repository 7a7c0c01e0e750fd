using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// Class that represents the SSO session state.
	/// </summary>
	[Serializable]
	internal class SSOSessionState
	{
		string partnerName;
		string nameID;
        IDictionary<string, string> sessionIndexes = new Dictionary<string, string>();

        /// <summary>
		/// Get or set the partner name.
		/// </summary>
		public string PartnerName
		{
			get
			{
				return partnerName;
			}
			set
			{
				partnerName = value;
			}
		}

		/// <summary>
		/// Get or set the name ID.
		/// </summary>
		public NameID NameID
		{
			get
			{
				if (!String.IsNullOrEmpty(nameID))
				{
					return new NameID(Xml.LoadDocument(nameID).DocumentElement);
				}

				return null;
			}
			set
			{
				nameID = value.ToXml(Xml.CreateDocument()).OuterXml;
			}
		}

        /// <summary>
        /// Get or set the session indexes.
        /// A service provider application has only one session index at the most since it supports one IdP session at a time. 
        /// An identity provider application can have multiple session indexes, one per SP session.
        /// </summary>
        public IDictionary<string, string> SessionIndexes
        {
            get
            {
                return sessionIndexes;
            }
            set
            {
                sessionIndexes = value;
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(String.Format("Partner name: {0}", partnerName));
            builder.AppendLine(String.Format("Name ID: {0}", nameID));

            foreach (string sessionIndex in sessionIndexes.Values)
            {
                builder.AppendLine(String.Format("Session index: {0}", sessionIndex));
            }

            return builder.ToString();
        }
    }
}
