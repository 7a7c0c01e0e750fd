using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Text;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Data
{
	/// <summary>
	/// Class that represents a database connection.
	/// </summary>
	internal class DatabaseConnection : IDisposable
	{
		DbProviderFactory providerFactory;
		DbConnection connection;
        private const string defaultParameterMarkerFormat = "@{0}";
        private string parameterMarkerFormat;
        private static IDictionary<string, string> parameterMarkerFormats =
            new Dictionary<string, string>
            {
                { "System.Data.SqlClient", "@{0}" },
                { "System.Data.SqlServerCe.4.0", "@{0}" },
                { "Oracle.DataAccess.Client", ":{0}" },
                { "MySql.Data.MySqlClient", "@{0}" },
                { "MySqlConnector", "@{0}" },
                { "Npgsql", "@{0}" }
            };

        /// <summary> 
        /// Get the parameter marker format used for the specified provider.
        /// </summary> 
        private void GetParameterMarkerFormat(string providerName)
        {
            if (parameterMarkerFormats.ContainsKey(providerName))
            {
                parameterMarkerFormat = parameterMarkerFormats[providerName];

                return;
            }

            try
            {
                parameterMarkerFormat = (string)connection.GetSchema(DbMetaDataCollectionNames.DataSourceInformation).Rows[0][DbMetaDataColumnNames.ParameterMarkerFormat];
            }
            catch (Exception)
            {
                // Some providers don't support the data source information meta data collection.
            }

            // Use the default parameter marker format if it's not provided by the database provider.
            if (String.IsNullOrEmpty(parameterMarkerFormat))
            {
                parameterMarkerFormat = defaultParameterMarkerFormat;
            }
        }

        /// <summary>
        /// Create a command.
        /// </summary>
        private DbCommand CreateCommand(CommandType commandType, string commandText, DbParameter[] parameters)
        {
            DbCommand command = providerFactory.CreateCommand();
            command.Connection = connection;
            command.CommandType = commandType;

            if (parameters != null)
            {
                string[] parameterNames = new string[parameters.Length];

                // Format the parameter markers.
                for (int i = 0; i < parameters.Length; i++)
                {
                    command.Parameters.Add(parameters[i]);
                    parameterNames[i] = String.Format(parameterMarkerFormat, parameters[i].ParameterName);
                }

                // Use the parameter markers in the command text.
                commandText = String.Format(commandText, parameterNames);
            }

            Diagnostics.Verbose("Database command: {0}", commandText);

            if (Diagnostics.VerboseEnabled && (parameters != null))
            {
                var builder = new StringBuilder();

                builder.Append("Database parameters:");

                foreach (DbParameter parameter in parameters)
                {
                    builder.AppendLine();
                    builder.AppendFormat("{0}={1}", parameter.ParameterName, parameter.Value.ToString());
                }

                Diagnostics.Verbose(builder.ToString());
            }

            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Construct a database connection using the configured connection string.
        /// </summary>
		public DatabaseConnection(ConnectionStringSettings connectionStringSettings)
            : this(connectionStringSettings.ProviderName, connectionStringSettings.ConnectionString)
        {
        }

        /// <summary>
        /// Construct a database connection.
        /// </summary>
		public DatabaseConnection(string providerName, string connectionString)
		{
            Diagnostics.Verbose("Database provider name: {0}.", providerName);

            providerFactory = DbProviderFactories.GetFactory(providerName);

            connection = providerFactory.CreateConnection();
            connection.ConnectionString = connectionString;
            connection.Open();

            GetParameterMarkerFormat(providerName);
        }

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        public void Dispose()
		{
			// If the database connection is still open, free its resources.
			if (connection != null)
			{
				connection.Dispose();
			}
		}

        /// <summary>
        /// Create a parameter.
        /// </summary>
        public DbParameter CreateParameter(string parameterName, object parameterValue, DbType parameterType, ParameterDirection parameterDirection)
        {
            DbParameter parameter = providerFactory.CreateParameter();

            parameter.ParameterName = parameterName;
            parameter.Value = parameterValue;
            parameter.DbType = parameterType;
            parameter.Direction = parameterDirection;

            return parameter;
        }

        /// <summary>
        /// Create a parameter using the specified value and default db type and direction.
        /// The db type, direction and size can be inferred from the value.
        /// </summary>
        public DbParameter CreateParameter(string parameterName, object parameterValue)
        {
            DbParameter parameter = providerFactory.CreateParameter();

            parameter.ParameterName = parameterName;
            parameter.Value = parameterValue;

            return parameter;
        }

        /// <summary>
        /// Execute a scalar query.
        /// </summary>
        public object ExecuteScalar(CommandType commandType, string commandText, params DbParameter[] parameters)
        {
            using (DbCommand command = CreateCommand(commandType, commandText, parameters))
            {
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Execute a non-query (e.g. INSERT, UPDATE, DELETE).
        /// </summary>
        public int ExecuteNonQuery(CommandType commandType, string commandText, params DbParameter[] parameters)
        {
            using (DbCommand command = CreateCommand(commandType, commandText, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Execute a query that returns rows.
        /// </summary>
        public DbDataReader ExecuteReader(CommandType commandType, string commandText, params DbParameter[] parameters)
        {
            using (DbCommand command = CreateCommand(commandType, commandText, parameters))
            {
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Start a transaction.
        /// </summary>
        public DbTransaction BeginTransaction()
        {
            return connection.BeginTransaction();
        }
    }
}
