/*
 * Supplies the console tool's connection strings, help screen and message output. A connection
 * string is read from the server configuration once its folder and ServerConfig.xml file are
 * found, or it is assembled from a host and instance name with fixed settings. Normal messages go
 * to standard output with the tool's name as a prefix, and errors go to standard error with an
 * "Error: " prefix.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Obvilix.Server.Common;

namespace Obvilix.Server.DBMaintenance
{
	using Console = System.Console;
	public class DBUpgConsStaticHelper

	{
        /// <summary>
        /// Prefix that ShowMessage puts before every message, separated by a colon and space.
        /// </summary>
        private static String DB_UPGRADE_CONSOLE_NAME = "DBUpgradeConsole";

        /// <summary>
        /// Throws FileNotFoundException, with no message, when either the config folder or the
        /// ServerConfig.xml file in it is missing; the connection string is read from
        /// ServerConfig.Instance only when both exist.
        /// </summary>
        public static String GetConnectionStringFromServerConfigFile()
        {
            String connectionString = String.Empty;


            if (Directory.Exists(ServerConstants.ServerConfigPath))
            {

                // The path is joined with a literal backslash, so the file is looked for directly
                // inside ServerConfigPath.
                if(File.Exists(ServerConstants.ServerConfigPath + @"\ServerConfig.xml"))
                {

                    connectionString = Obvilix.Server.Common.ServerConfig.Instance.DataStore.ConnectionString;
                }

			else 
			{
                throw new FileNotFoundException();	
			}

            }

            else
            {
                
                throw new FileNotFoundException();
            }


            return connectionString;
        }

		/// <summary>
		/// Host and instance are inserted as given, without checks; for host "dbhost" and instance
		/// "inst" the result starts "Data Source=dbhost\inst; Initial Catalog=ObvilixCore;" and
		/// ends "Connect Timeout=20 ", with a space after every pair including the last.
		/// </summary>
		public static String GetConnectionString(String serverHostName, String serverInstanceName)
		{
			StringBuilder connectionString = new StringBuilder();
			
			connectionString.AppendFormat("Data Source={0}\\{1};", serverHostName, serverInstanceName);
			connectionString.Append(" ");

			connectionString.Append("Initial Catalog=ObvilixCore;");
			connectionString.Append(" ");

			// Windows authentication is used, so the account running the tool needs rights on the
			// ObvilixCore database.
			connectionString.Append("Integrated Security=true;");
			connectionString.Append(" ");

			connectionString.Append("Pooling=true;");
			connectionString.Append(" ");

			connectionString.Append("User Instance=false;");
			connectionString.Append(" ");

			connectionString.Append("Connect Timeout=20");
			connectionString.Append(" ");


			return connectionString.ToString();
		}

		public static void ShowHelp()
		{

			Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
			String versionNumber = assemblyVersion.Major.ToString() + "." + assemblyVersion.Minor.ToString();

			Console.WriteLine();
			Console.WriteLine("=====================================================");
            Console.WriteLine(String.Format("Obvilix Database Upgrade Console Utility (Version {0})", versionNumber));
			Console.WriteLine("=====================================================");
			Console.WriteLine();

            Console.WriteLine("This utility will upgrade the Obvilix Database to the latest version. ");
            Console.WriteLine();

			Console.WriteLine("   SYNTAX: ");
			Console.WriteLine("     DBUpgradeConsole Upgrade [ConnectionString]  | [DBHostName  DBInstanceName]");
			Console.WriteLine();
			

			Console.WriteLine("   Where: ");
			Console.WriteLine("   [Connection string] is \"Data Source=<DBHostName>\\<DBInstanceName>; ");
			Console.WriteLine("                     Initial Catalog=ObvilixCore; Integrated Security=<bool>;");
			Console.WriteLine("                     Pooling=<bool>; User Instance=<bool>; ");
			Console.WriteLine("                     Connect Timeout=<secs>)\"");
			Console.WriteLine("   [DBHostName]      is the name of the Database server");
			Console.WriteLine("   [DBInstanceName]  is the name of the Database Instance on the Database Server"); 
            Console.WriteLine("                     hosting the Obvilix database");
			Console.WriteLine();

			Console.WriteLine("------------------------------------------------------");
			Console.WriteLine();

        }


        public static void ShowErrorMessage(String message)
        {
            // Written to standard error so it stays apart from the normal output that ShowMessage
            // and ShowHelp write.
            String errorMessage = String.Format("Error: {0}", message);
            Console.Error.WriteLine(errorMessage);
        }


        public static void ShowMessage(String message)
        {

            String prefixedMessage = String.Format("{0}: {1}", DBUpgConsStaticHelper.DB_UPGRADE_CONSOLE_NAME, message);

            Console.WriteLine(prefixedMessage);
        }

    }

}
