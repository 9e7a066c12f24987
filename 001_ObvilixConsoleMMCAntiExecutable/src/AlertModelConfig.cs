/*
 * Serializable settings object for license alert scheduling: two time intervals plus the last time
 * the server-enterprise and the enterprise license alerts each fired.
 */
using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable]
    public class AlertModelConfig : XmlSerializerBase
    {
        public AlertModelConfig()
        {
            // Defaults are a ten-hour CheckTime and a seven-day ScheduleTime (TimeSpan(days, h, m,
            // s)); new DateTime() gives DateTime.MinValue for both fire times.
            CheckTime = new TimeSpan(10, 0, 0);
            ScheduleTime = new TimeSpan(7, 0, 0, 0);
            ServerEntLicenseAlertLastFireTime = new DateTime();
            EnterpriseLicenseAlertLastFireTime = new DateTime();
        }

        #region Properties

        public TimeSpan CheckTime { get;  set; }

        public TimeSpan ScheduleTime { get;  set; }

        public DateTime ServerEntLicenseAlertLastFireTime { get;  set; }

        public DateTime EnterpriseLicenseAlertLastFireTime { get;  set; }      

        #endregion
    }
}
