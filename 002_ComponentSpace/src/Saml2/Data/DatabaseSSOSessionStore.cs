using System.Data.Common;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Data
{
    /// <summary>
    /// Class that implements a database session state store.
    /// </summary>
    public class DatabaseSSOSessionStore : AbstractDatabaseSSOSessionStore
	{
        /// <summary>
        /// Construct a database session state store using the default name connection string.
        /// </summary>
        public DatabaseSSOSessionStore()
        {
        }

        /// <summary>
        /// Construct a database session state store using the specified connection string.
        /// </summary>
        public DatabaseSSOSessionStore(string connectionStringName)
			: this(connectionStringName, null)
		{
		}

        /// <summary> 
        /// Construct a database session state store using the specified connection string name and table name.
        /// If the table name is null, use the default table name.
        /// </summary> 
        public DatabaseSSOSessionStore(string connectionStringName, string tableName)
            : base(connectionStringName, tableName)
        {
        }

        /// <summary> 
        /// Construct a database session state store using the specified provider name, connection string and table name.
        /// If the table name is null, use the default table name.
        /// </summary> 
        public DatabaseSSOSessionStore(string providerName, string connectionString, string tableName)
            : base(providerName, connectionString, tableName)
        {
        }
    }
}
