using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Web.Configuration;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// Class that implements a database ID cache.
	/// </summary>
	public class DatabaseIDCache : IIDCache, IDisposable
	{
        private const string defaultConnectionStringName = "SAML";
        private const string defaultTableName = "SAMLIdentifiers";
        private const string defaultIDColumnName = "ID";
        private const string defaultExpirationDateTimeColumnName = "ExpirationDateTime";

		bool disposed;
		string providerName;
		string connectionString;
		bool deleteExpiredPriorToAdd;
        Timer timer;

        private void TimerCallback(object state)
        {
            try
            {
                DeleteExpired();
            }
            catch (Exception exception)
            {
                Diagnostics.Verbose(exception);
            }
        }

        private bool Exists(string id)
        {
            try
            {
                using (DatabaseConnection db = new DatabaseConnection(providerName, connectionString))
                {
                    string commandText = String.Format("SELECT {0} FROM {1} WHERE {0} = {{0}}", idColumnName, tableName);

                    using (DbDataReader reader = db.ExecuteReader(CommandType.Text, commandText,
                        db.CreateParameter(idColumnName, id, DbType.String, ParameterDirection.Input)))
                    {
                        if (reader.Read())
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Diagnostics.Verbose(exception);
            }

            return false;
        }

        /// <summary>
        /// Releases the unmanaged resources and optionally releases the managed resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                StopDeletingExpired();
            }

            disposed = true;
        }

        /// <summary>
        /// Construct a database ID cache using the default name connection string and table name.
        /// </summary>
        public DatabaseIDCache()
            : this(defaultConnectionStringName)
        {
        }

        /// <summary>
        /// Construct a database ID cache using the specified connection string and the default table name.
        /// </summary>
        public DatabaseIDCache(string connectionStringName)
			: this(connectionStringName, null)
		{
		}
		string tableName = defaultTableName;
        private string idColumnName = defaultIDColumnName;
        private string expirationDateTimeColumnName = defaultExpirationDateTimeColumnName;

        /// <summary> 
        /// Construct a database ID cache using the specified connection string name and table name.
        /// If the table name is null, use the default table name.
        /// </summary> 
        public DatabaseIDCache(string connectionStringName, string tableName)
        {
            if (String.IsNullOrEmpty(tableName))
            {
                Diagnostics.Verbose("The database ID cache connection string name is {0}.", connectionStringName);
            }
            else
            {
                Diagnostics.Verbose("The database ID cache connection string name is {0} and the table name is {1}.", connectionStringName, tableName);
            }

            ConnectionStringSettings connectionStringSettings = WebConfigurationManager.ConnectionStrings[connectionStringName];

            if (connectionStringSettings == null) {
                throw new SAMLDatabaseException(String.Format("The connection string {0} hasn't been configured.", connectionStringName));
            }

			providerName = connectionStringSettings.ProviderName;
			connectionString = connectionStringSettings.ConnectionString;

            if (!String.IsNullOrEmpty(tableName)) {
                this.tableName = tableName;
			}
		}

        /// <summary> 
        /// Construct a database ID cache using the specified provider name, connection string and table name.
        /// If the table name is null, use the default table name.
        /// </summary> 
        public DatabaseIDCache(string providerName, string connectionString, string tableName)
        {
            Diagnostics.Verbose("The database ID cache provider name is {0}, the connection string is {1} and the table name is {2}.", providerName, "********", tableName);

            this.providerName = providerName;
            this.connectionString = connectionString;

            if (!String.IsNullOrEmpty(tableName)) {
                this.tableName = tableName;
            }
        }

        /// <summary>
        /// Gets or sets the identifier database column name.
        /// </summary>
        public string IDColumnName
        {
            get
            {

                return idColumnName;
            }
            set
            {
                idColumnName = value;

                Diagnostics.Verbose("An ID column name of {0} has been specified.", idColumnName);
            }
        }

        /// <summary>
        /// Gets or sets the expiration date/time database column name.
        /// </summary>
        public string ExpirationDateTimeColumnName
        {
            get
            {

                return expirationDateTimeColumnName;
            }
            set
            {
                expirationDateTimeColumnName = value;

                Diagnostics.Verbose("An expiration date/time column name of {0} has been specified.", expirationDateTimeColumnName);
            }
        }

		/// <summary>
		/// Gets or sets whether to delete expired identifiers prior to adding an identifier.
		/// By default, expired identifiers are deleted separately.
		/// </summary>
		public bool DeleteExpiredPriorToAdd
		{
			get
			{
				return deleteExpiredPriorToAdd;
			}
			set
			{
				deleteExpiredPriorToAdd = value;
			}
		}

        /// <summary> 
        /// Add an ID to the cache. If the ID already exists in the cache, return false;
        /// otherwise, return true.
        /// </summary> 
        public bool Add(string id, DateTime expirationDateTime)
        {
            Diagnostics.Verbose("The ID {0} with expiration time {1} is being added to the database ID cache.", id, expirationDateTime.ToString());

            try
            {
                if (deleteExpiredPriorToAdd)
                {
                    DeleteExpired();
                }

                using (DatabaseConnection db = new DatabaseConnection(providerName, connectionString))
                {
                    string commandText = String.Format("INSERT INTO {0} ({1}, {2}) VALUES({{0}}, {{1}})", tableName, idColumnName, expirationDateTimeColumnName);

                    db.ExecuteNonQuery(CommandType.Text, commandText, 
						db.CreateParameter(idColumnName, id, DbType.String, ParameterDirection.Input),
                        db.CreateParameter(expirationDateTimeColumnName, expirationDateTime, DbType.DateTime, ParameterDirection.Input));
                }

                return true;
            }
			catch (SAMLException)
			{
				throw;
			}
            catch (Exception exception)
			{
                Diagnostics.Verbose(exception);

				// Check for a duplicate key error, resulting from a replay.
                if (exception is DbException && Exists(id))
				{
                    Diagnostics.Verbose("The ID {0} already exists in the database ID cache.", id);

                    return false;
				}

                throw new SAMLDatabaseException("The ID couldn't be inserted into the database ID cache.", exception);
            }
        }

        /// <summary> 
        /// Delete all expired entries.
        /// </summary> 
        public int DeleteExpired()
        {
            Diagnostics.Verbose("Expired IDs are being deleted from the database ID cache.");

            using (DatabaseConnection db = new DatabaseConnection(providerName, connectionString))
            {
                string commandText = String.Format("DELETE FROM {0} WHERE {1} <= {{0}}", tableName, expirationDateTimeColumnName);

                return db.ExecuteNonQuery(CommandType.Text, commandText,
                    db.CreateParameter(expirationDateTimeColumnName, DateTime.UtcNow, DbType.DateTime, ParameterDirection.Input));
            }
        }

        /// <summary>
        /// Start deleting expired entries.
        /// </summary>
        public void StartDeletingExpired(TimeSpan dueTime, TimeSpan period)
        {
            if (timer == null)
            {
                timer = new Timer(TimerCallback, null, dueTime, period);
            }
            else
            {
                timer.Change(dueTime, period);
            }
        }

        /// <summary>
        /// Stop deleting expired entries.
        /// </summary>
        public void StopDeletingExpired()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
	}
}
