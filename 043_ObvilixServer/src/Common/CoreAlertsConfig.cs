/*
 * Holds the core alert settings: polling intervals, disk and SQL Express usage limits, and when
 * alerts last fired. The constructor takes the interval defaults from ServerConstants and sets
 * both percentage limits to 90.
 */
using System;
using System.Collections.Generic;

namespace Obvilix.Server.Common
{
    public class CoreAlertsConfig : ServerConfigXmlBase
    {
        public CoreAlertsConfig()
        {
            SqlExpressNearCapacityDetectFrequency = ServerConstants.DefaultSqlExpressNearCapacityDetectFrequency;
            SqlExpressNearCapacityAlertScheduleTime = ServerConstants.DefaultSqlExpressNearCapacityAlertPollingInterval;
            LowDiskSpaceAlertScheduleTime = ServerConstants.DefaultLowDiskSpaceAlertPollingInterval;
            EmailFailureAlertSceduleTime = ServerConstants.DefaultEmailFailureAlertSceduleTime;
            AllowedMaxDiskUsagePercent = 90;
            AllowedMaxCapacityOfExpressDatabaseInPercent = 90;
            // Starts empty so entries can be added without a null check. The two DateTime
            // last-fire properties are not set here, so they begin as DateTime.MinValue.
            AlertLastFireTime = new Dictionary<string, string>();
        }

        public TimeSpan SqlExpressNearCapacityDetectFrequency { get; set; }
        public TimeSpan SqlExpressNearCapacityAlertScheduleTime { get; set; }
        public TimeSpan LowDiskSpaceAlertScheduleTime { get; set; }
        public TimeSpan EmailFailureAlertSceduleTime { get; set; }
        public int AllowedMaxDiskUsagePercent { get; set; }
        public int AllowedMaxCapacityOfExpressDatabaseInPercent { get; set; }
        public Dictionary<string, string> AlertLastFireTime { get; set; }
        public DateTime FailedEmailAlertLastFireTime { get; set; }
        public DateTime SqlExpressNearCapacityAlertLastFireTime { get; set; }
    }
}
