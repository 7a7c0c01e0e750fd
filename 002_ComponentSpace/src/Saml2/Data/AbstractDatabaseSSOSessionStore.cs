using System;
using System.Web;
using System.Data;
using System.Web.Configuration;
using System.Configuration;
using System.Data.Common;

using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// Abstract database store of SSO session state.
	/// </summary>
	/// <remarks>
	/// <para>All the members of this class are thread-safe.</para>
	/// </remarks>
	public abstract class AbstractDatabaseSSOSessionStore : AbstractSSOSessionStore
	{
		/// <summary>
		/// Initializes an instance of a database store of SSO session state with default connection string and table names.
		/// </summary>
		public AbstractDatabaseSSOSessionStore() : this(defaultConnectionStringName, null)
		{
		}

		/// <summary>
		/// Initializes an instance of a database store of SSO session state with a connection string name and default table name.
		/// </summary>
		/// <param name="connectionStringName">The connection string name.</param>
		public AbstractDatabaseSSOSessionStore(string connectionStringName) : this(connectionStringName, null)
		{
		}

		/// <summary>
		/// Initializes an instance of a database store of SSO session state with a connection string name and table name.
		/// </summary>
		/// <param name="connectionStringName">The connection string name.</param>
		/// <param name="tableName">The name of the database table that stores the session data.</param>
		public AbstractDatabaseSSOSessionStore(string connectionStringName, string tableName)
		{
			string logMessage;

			if(string.IsNullOrEmpty(tableName))
				logMessage = "The database SSO session store connection string name is {0}.";
			else
				logMessage = "The database SSO session store connection string name is {0} and the table name is {1}.";

			Diagnostics.Verbose(logMessage, connectionStringName, tableName);

			ConnectionStringSettings connectionStringSettings = WebConfigurationManager.ConnectionStrings[connectionStringName];

			if (connectionStringSettings == null)
			{
				throw new SAMLDatabaseException(string.Format("The connection string {0} hasn't been configured.", connectionStringName));
			}

			providerName = connectionStringSettings.ProviderName;
			connectionString = connectionStringSettings.ConnectionString;

			// Use default table if not specified.
			if(!string.IsNullOrEmpty(tableName))
				this.tableName = tableName;
		}

		/// <summary>
		/// Initializes an instance of a database store of SSO session state with a connection string settings.
		/// </summary>
		/// <param name="providerName">The provider name.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="tableName">The name of the database table that stores the session data.</param>
		public AbstractDatabaseSSOSessionStore(string providerName, string connectionString, string tableName)
		{
			Diagnostics.Verbose("The database SSO session store provider name is {0}, the connection string is {1} and the table name is {2}.", providerName, "********", tableName);

			this.providerName = providerName;
			this.connectionString = connectionString;

			// Use default table if not specified.
			if(!string.IsNullOrEmpty(tableName))
				this.tableName = tableName;
		}

		#region ISSOSessionStore Members
		/// <summary>
		/// Load the SSO session state from the database store.
		/// </summary>
		/// <param name="type">The type of the SSO session state.</param>
		/// <returns>The SSO session state.</returns>
		public override object Load(Type type)
		{
			Diagnostics.Verbose("The {0} is being loaded from the database SSO session store.", type.Name);

			try
			{
				using (DatabaseConnection databaseConnection = new DatabaseConnection(providerName, connectionString))
				{
					string commandText = string.Format("SELECT {0} FROM {1} WHERE {2} = {{0}}", sessionObjectColumnName, tableName, sessionIDColumnName);
					string sessionID = CreateSessionIDForType(type);

					using(DbDataReader dataReader = databaseConnection.ExecuteReader(
						CommandType.Text,
						commandText,
						databaseConnection.CreateParameter(sessionIDColumnName, sessionID, DbType.String, ParameterDirection.Input)))
					{
						if(!dataReader.Read())
							return null;

						return Deserialize((byte[])dataReader.GetValue(0));
					}
				}
			}
			catch(SAMLException)
			{
				throw;
			}
			catch(Exception ex)
			{
				Diagnostics.Verbose(ex);
				throw new SAMLDatabaseException("The SSO session object couldn't be retrieved from the database SSO session store.", ex);
			}
		}

		/// <summary>
		/// Save the SSO session state to the database store.
		/// </summary>
		/// <param name="ssoSession">The SSO session state.</param>
		public override void Save(object ssoSession)
		{
			Diagnostics.Verbose("The {0} is being saved to the database SSO session store.", ssoSession.GetType().Name);

			try
			{
				using(DatabaseConnection databaseConnection = new DatabaseConnection(providerName, connectionString))
				{
					string commandText = string.Format("UPDATE {0} SET {1}={{1}}, {2}={{2}} WHERE {3}={{0}}",
						tableName,
						updateDateTimeColumnName,
						sessionObjectColumnName,
						sessionIDColumnName);

					string sessionID = CreateSessionIDForType(ssoSession.GetType());
					DateTime updateDateTime = DateTime.UtcNow;
					byte[] sessionObject = Serialize(ssoSession);

					// Try updating the session state first assuming that there could one from a previous session.
					if (databaseConnection.ExecuteNonQuery(
						CommandType.Text,
						commandText,
						databaseConnection.CreateParameter(sessionIDColumnName, sessionID, DbType.String, ParameterDirection.Input),
						databaseConnection.CreateParameter(updateDateTimeColumnName, updateDateTime, DbType.DateTime, ParameterDirection.Input),
						databaseConnection.CreateParameter(sessionObjectColumnName, sessionObject, DbType.Binary, ParameterDirection.Input)) > 0)
					{
						return;
					}

					commandText = string.Format("INSERT INTO {0} ({1}, {2}, {3}) VALUES({{0}}, {{1}}, {{2}})", tableName, sessionIDColumnName, updateDateTimeColumnName, sessionObjectColumnName);

					databaseConnection.ExecuteNonQuery(
						CommandType.Text,
						commandText,
						databaseConnection.CreateParameter(sessionIDColumnName, sessionID, DbType.String, ParameterDirection.Input),
						databaseConnection.CreateParameter(updateDateTimeColumnName, updateDateTime, DbType.DateTime, ParameterDirection.Input),
						databaseConnection.CreateParameter(sessionObjectColumnName, sessionObject, DbType.Binary, ParameterDirection.Input));
				}
			}
			catch(SAMLException)
			{
				throw;
			}
			catch(Exception ex)
			{
				Diagnostics.Verbose(ex);
				throw new SAMLDatabaseException("The SSO session object couldn't be inserted into or updated in the database SSO session store.", ex);
			}
		}

		/// <summary>
		/// Delete the SSO session state from the database store.
		/// </summary>
		/// <param name="type">The type of the SSO session state.</param>
		public override void Delete(Type type)
		{
			Diagnostics.Verbose("The {0} is being removed from the database SSO session store.", type.Name);

			string sessionID = CreateSessionIDForType(type);
			Delete(sessionID);
		}
		#endregion

		#region Public Methods / Properties
		/// <summary>
		/// Deletes expired SSO sessions from the database.
		/// </summary>
		/// <param name="expirationDateTime">The expiration date/time.</param>
		/// <returns>The number of SSO sessions deleted.</returns>
		public int DeleteExpired(DateTime expirationDateTime)
		{
			Diagnostics.Verbose("Session data older than {0} are being deleted from the database SSO session store.", expirationDateTime.ToString());

			int count = 0;

			using (DatabaseConnection databaseConnection = new DatabaseConnection(providerName, connectionString))
			{
				string commandText = string.Format("DELETE FROM {0} WHERE {1} <= {{0}}", tableName, updateDateTimeColumnName);

				count = databaseConnection.ExecuteNonQuery(
					CommandType.Text,
					commandText,
					databaseConnection.CreateParameter(updateDateTimeColumnName, expirationDateTime, DbType.DateTime, ParameterDirection.Input));
			}

			return count;
		}

		/// <summary>
		/// Deletes the SSO session from the database.
		/// </summary>
		/// <param name="sessionID">The session ID.</param>
		/// <returns>The number of SSO sessions deleted.</returns>
		/// <exception cref="SAMLDatabaseException">The exception that is thrown when the SSO session object couldn't be deleted from the database.</exception>
		public int Delete(string sessionID)
		{
			Diagnostics.Verbose("Session data with session ID {0} are being deleted from the database SSO session store.", sessionID);

			using (DatabaseConnection databaseConnection = new DatabaseConnection(providerName, connectionString))
			{
				string commandText = string.Format("DELETE FROM {0} WHERE {1} LIKE {{0}}", tableName, sessionIDColumnName);

				int count = databaseConnection.ExecuteNonQuery(
					CommandType.Text,
					commandText,
					databaseConnection.CreateParameter(sessionIDColumnName, string.Format("{0}%", sessionID), DbType.String, ParameterDirection.Input));

				return count;
			}
		}

		/// <summary>
		/// Gets and sets the name of the column holding the session ID.
		/// </summary>
		public string SessionIDColumnName
		{
			get {return this.sessionIDColumnName;}
			set
			{
				this.sessionIDColumnName = value;
				Diagnostics.Verbose("A session ID column name of {0} has been specified.", sessionIDColumnName);
			}
		}

		/// <summary>
		/// Gets and sets the name of the column holding the last update date time.
		/// </summary>
		public string UpdateDateTimeColumnName
		{
			get {return this.updateDateTimeColumnName;}
			set
			{
				this.updateDateTimeColumnName = value;
				Diagnostics.Verbose("An update date/time column name of {0} has been specified.", updateDateTimeColumnName);
			}
		}

		/// <summary>
		/// Gets and sets the name of the column holding the serialized session object.
		/// </summary>
		public string SessionObjectColumnName
		{
			get {return this.sessionObjectColumnName;}
			set
			{
				this.sessionObjectColumnName = value;
				Diagnostics.Verbose("A session object column name of {0} has been specified.", sessionObjectColumnName);
			}
		}
		#endregion

		#region Private Fields
		private const string defaultConnectionStringName = "SAML";
		private const string defaultTableName = "SSOSessions";
		private const string defaultSessionIDColumnName = "SessionID";
		private const string defaultUpdateDateTimeColumnName = "UpdateDateTime";
		private const string defaultSessionObjectColumnName = "SessionObject";

		private string providerName;
		private string connectionString;
		private string tableName = defaultTableName;
		private string sessionIDColumnName = defaultSessionIDColumnName;
		private string updateDateTimeColumnName = defaultUpdateDateTimeColumnName;
		private string sessionObjectColumnName = defaultSessionObjectColumnName;
		#endregion
	}
}
