/*
 * Builds SqlCommand and SqlConnection objects. Commands take their timeout from ServerConfig. The
 * parameterless connection factories use the configured connection strings. The four-argument
 * overloads build a SQL-authentication connection string from a user, a password and a server path
 * of the form server\instance, and fall back to the configured string when SQL authentication is
 * off. Nothing here opens a connection; the caller owns and disposes what is returned.
 */
using System;
using System.Data.SqlClient;
using Obvilix.Server.Common;

namespace Obvilix.Console.DataStore
{
    public class SqlClientFactory
    {
		/// <summary>
		/// Throws a plain Exception. The path must contain a backslash: "srv" is rejected and
		/// "srv\inst" passes.
		/// </summary>
		private static void ValidateInput(string userId, string password, string databaseServerPath)
		{
			if (string.IsNullOrEmpty(userId))
				throw new Exception("Invalid or empty user id.");

			if (string.IsNullOrEmpty(password))
				throw new Exception("Invalid or empty password.");

			if (string.IsNullOrEmpty(databaseServerPath) || !databaseServerPath.Contains(@"\"))
				throw new Exception("Invalid database server path");
		}

		public static SqlCommand CreateCommand()
        {
            // The timeout is read from configuration on every call, so a configuration change
            // applies to commands created afterwards.
            return new SqlCommand() 
                                    { 
                                        CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds
                                    };
        }

        public static SqlCommand CreateCommand(string command)
        {
            return new SqlCommand(command)  
                                            {
                                                CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds
                                            };
        }

        public static SqlCommand CreateCommand(string command, SqlConnection connection)
        {
            return new SqlCommand(command, connection) 
                                                        {
                                                            CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds
                                                        };
        }

        public static SqlConnection CreateConnection()
        {
            return new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString);
        }

        public static SqlConnection CreateConnectionForFcc24DB()
        {
            return new SqlConnection(ServerConfig.Instance.DataStore.ConnectionStringFcc24);
        }

				/// <summary>
				/// When SQL authentication is off, the user, password and path are ignored and not
				/// validated.
				/// </summary>
				public static SqlConnection CreateConnection(string userId, string password, string databaseServerPath, bool bUseSqlAuthentication)
				{
					if (!bUseSqlAuthentication)
						return CreateConnection();

					ValidateInput(userId, password, databaseServerPath);

					string connectionString = string.Empty;
					// Splits at the first backslash: "srv\inst" gives "srv" and "inst", and
					// "a\b\c" gives "a" and "b\c". The split is safe because ValidateInput has
					// already required a backslash.
					string sqlIpAddress = databaseServerPath.Substring(0, databaseServerPath.IndexOf('\\'));
					string sqlPipe = databaseServerPath.Substring(databaseServerPath.IndexOf('\\') + 1);


						SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
						// Rejoining the two parts gives back the original path as the data source.
						builder.DataSource = sqlIpAddress + @"\" + sqlPipe;
						// The catalog is fixed here and does not come from configuration.
						builder.InitialCatalog = "ObvilixCore";
						builder.Pooling = true;
						builder.UserInstance = false; //so as to avoid AttachdDBFilename... 
						builder.IntegratedSecurity = false;
						builder.UserID = userId;
						builder.Password = password;
						builder.ConnectTimeout = 20; //Number of seconds to wait before retrying database conn for register request.

						connectionString = builder.ToString();

          return new SqlConnection(connectionString);
				}

				/// <summary>
				/// Same steps as the other credentialed overload, except that it falls back to the
				/// second configured connection string and uses a different fixed catalog.
				/// </summary>
				public static SqlConnection CreateConnectionForFcc24DB(string userId, string password, string databaseServerPath, bool bUseSqlAuthentication)
				{
					if (!bUseSqlAuthentication)
						return CreateConnectionForFcc24DB();

					ValidateInput(userId, password, databaseServerPath);

					string connectionString = string.Empty;
					string sqlIpAddress = databaseServerPath.Substring(0, databaseServerPath.IndexOf('\\'));
					string sqlPipe = databaseServerPath.Substring(databaseServerPath.IndexOf('\\') + 1);


						SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
						builder.DataSource = sqlIpAddress + @"\" + sqlPipe;
						builder.InitialCatalog = "ObvilixEnterpriseDatabase";
						builder.Pooling = true;
						builder.UserInstance = false; //so as to avoid AttachdDBFilename... 
						builder.IntegratedSecurity = false;
						builder.UserID = userId;
						builder.Password = password;
						builder.ConnectTimeout = 20; //Number of seconds to wait before retrying database conn for register request.

						connectionString = builder.ToString();

						return new SqlConnection(connectionString);
				}
    }
}
