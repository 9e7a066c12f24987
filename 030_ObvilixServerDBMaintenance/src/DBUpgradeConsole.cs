/*
 * Command-line entry point that either checks whether the Obvilix database needs an upgrade or
 * performs it, and reports the outcome as the process exit code. Main reads the task keyword from
 * the first argument and picks the connection string by argument count: from the server config
 * file, as given, or built from host and instance. It then creates one DBUpgradeConsole, whose
 * constructor creates a tracer and then a DBUpgrade, and calls either UpgradeDB or
 * CheckIfUpgradeDBNeeded. Both wrap the DBUpgrade call, trace any exception and turn it into a
 * failure value instead of letting it reach Main.
 */
using System;
using Obvilix.Console.Common;
using Obvilix.Server.DBMaintenance;


namespace Obvilix.Server.DBMaintenance
{
    class DBUpgradeConsole
    {
        /// <summary>
        /// Compared after trimming and lower-casing the first argument, so "Upgrade" or " CHECK"
        /// also match.
        /// </summary>
        public static String g_UPGRADE_KEYWORD = "upgrade";
        public static String g_CHECK_KEYWORD   = "check";
        /// <summary>
        /// Exit codes: check returns 100 when an upgrade is needed and 0 when not; upgrade returns
        /// 1 on success and -20 on failure. Any other path, including bad input and a failed check,
        /// returns -1.
        /// </summary>
        public static Int32 g_RETVAL_CHECK_UPGRADE_NEEDED = 100;
        public static Int32 g_RETVAL_CHECK_UPGRADE_NOT_NEEDED = 0;
        public static Int32 g_RETVAL_UPGRADE_SUCCESS = 1;
        public static Int32 g_RETVAL_UPGRADE_FAIL = -20;


        /// <summary>
        /// Unknown is only the starting value; Main sets validInput true only after picking Upgrade
        /// or Check, so the switch never receives Unknown.
        /// </summary>
        enum EUpgradeConsoleTaskType
        {
            Upgrade, 
            Check,
            Unknown
        }

        private DBUpgrade m_dbUpgrade;
        private Tracing m_tracer;


        /// <summary>
        /// If DBUpgrade construction throws, the error is traced and m_dbUpgrade stays null, so the
        /// later call throws and is reported as a failed upgrade or check.
        /// </summary>
        public DBUpgradeConsole(string connectionString)
        {

            Initialize(connectionString);
        }

        /// <summary>
        /// Returns true only when HandleUpgrades finishes without throwing; any exception is traced
        /// and gives false, which Main maps to the upgrade failure code.
        /// </summary>
        public Boolean UpgradeDB()
        {
            Boolean result = false;

            try
            {

                m_dbUpgrade.HandleUpgrades();

                result = true;
            }
            catch (Exception ex)
            {

                String errorMessage = "An exception was caught while executing UpgradeDB(). ";
                m_tracer.Trace(errorMessage, ex);

            }

            return result;
        }

        /// <summary>
        /// A failed check returns null, not false, so it is not reported as "not needed".
        /// </summary>
        public Boolean? CheckIfUpgradeDBNeeded()
        {
            // The initial false is always replaced, either by the check's answer or by null in the
            // catch block.
            Boolean? result = false;

            try
            {

                result = m_dbUpgrade.IsDBUpgradeNeeded();
            }
            catch (Exception ex)
            {

                String errorMessage = "An exception was caught while executing IsDBUpgradeNeeded(). ";
                m_tracer.Trace(errorMessage, ex);
                result = null;
            }
            return result;
        }

        private void Initialize(string connectionString)
        {
            // The tracer must exist before InitializeDBUpgrade runs, because its catch block
            // writes the construction error through it.
            m_tracer = new Tracing("DBUpgrade", "DBUpgradeConsole");
            InitializeDBUpgrade(connectionString);
        }

        private void InitializeDBUpgrade(string connectionString)
        {
            try
            {

                m_dbUpgrade = new DBUpgrade(connectionString);
            }

            catch (Exception ex)
            {

                m_tracer.Error(ex);
            }
        }


        static int Main(String[] args)
        {
            // Stays -1 on every path that sets no other code: no arguments, unknown keyword, bad
            // argument count, missing config file, or a check that could not run.
            Int32 retVal = -1;

            EUpgradeConsoleTaskType taskType = EUpgradeConsoleTaskType.Unknown;
            Boolean validInput = false;
            String connectionString = null;


            // Returning here avoids reading args[0] from an empty array.
            if (args.Length == 0)
            {
                // call the help function and exit. 
                DBUpgConsStaticHelper.ShowHelp();
                validInput = false;
                return retVal;
            }


            if (args[0].Trim().ToLowerInvariant() == g_UPGRADE_KEYWORD.ToLowerInvariant())
            {
                taskType = EUpgradeConsoleTaskType.Upgrade;
                validInput = true;
            }
            else if (args[0].Trim().ToLowerInvariant() == g_CHECK_KEYWORD.ToLowerInvariant())
            {
                taskType = EUpgradeConsoleTaskType.Check;
                validInput = true;
            }
            else
            {
                DBUpgConsStaticHelper.ShowHelp();
                validInput = false;
            }



            // One argument takes the server config, two take args[1] as the full connection
            // string, three take host and instance, and four or more are rejected; for example
            // "check dbhost inst" builds the string from dbhost and inst.
            if (validInput)
            {
		// one argument 
                if (args.Length == 1)

                {
                    try
                    {
                        connectionString = DBUpgConsStaticHelper.GetConnectionStringFromServerConfigFile();
                        validInput = true;
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // Only FileNotFoundException is caught here; any other exception from
                        // reading the config leaves Main unhandled.
                        DBUpgConsStaticHelper.ShowErrorMessage("The Obvilix Core Server config file cannot be found. ");
                        validInput = false;
                    }
                }

                else if (args.Length == 2)
                {
                    // Used exactly as given, without parsing or checking.
                    connectionString = args[1];
                    validInput = true;
                }

                else if (args.Length == 3)
                {
                    connectionString = DBUpgConsStaticHelper.GetConnectionString(args[1], args[2]);
                    validInput = true;
                }
                else
                {
                    DBUpgConsStaticHelper.ShowErrorMessage("Invalid number of arguments");
                    validInput = false;
                }

            }

            if (validInput)
            {
                DBUpgradeConsole dbuc = new DBUpgradeConsole(connectionString);
                Boolean result;

                switch (taskType)
                {
                    case EUpgradeConsoleTaskType.Upgrade:

                        result = dbuc.UpgradeDB();
                        if (result)
                        {
                            retVal = g_RETVAL_UPGRADE_SUCCESS;
                        }
                        else
                        {
                            retVal = g_RETVAL_UPGRADE_FAIL;
                        }
                        break;
                    case EUpgradeConsoleTaskType.Check:

                        // Null means the check threw, so retVal keeps -1 and only the error
                        // message is printed.
                        Boolean? needed = dbuc.CheckIfUpgradeDBNeeded();
                        if (needed == null)
                        {
                            DBUpgConsStaticHelper.ShowErrorMessage("Cannot check whether the database needs to be upgraded. ");
                        }
                        else if (needed.Value)
                        {
                            DBUpgConsStaticHelper.ShowMessage("Database needs to be upgraded. ");
                            retVal = g_RETVAL_CHECK_UPGRADE_NEEDED;
                        }
                        else
                        {
                            DBUpgConsStaticHelper.ShowMessage("Database does not need to be upgraded. ");
                            retVal = g_RETVAL_CHECK_UPGRADE_NOT_NEEDED;
                        }
                        break;
                }

            }


            return retVal;
        }
    }
}
