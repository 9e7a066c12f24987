/*
 * Raises console alerts for the Enterprise and Server Enterprise license keys held in the server
 * configuration. For each key that is set, it decrypts the key, classifies it as valid, expired or
 * about to expire, and skips it if the last alert for that product is more recent than the
 * configured schedule interval. When an alert is added, the matching last-fire time is updated and
 * the configuration is saved under a server lock, so the next check is held back again.
 */
namespace Obvilix.Console.MMC.AntiExecutable
{
    using System;
    using System.Collections.Generic;
    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;

    public class LicenseExpiryStatusAlerts : AlertModelBase
    {
        private ICoreServer _OwnerServer;
        private AEServerConfiguration ServerConfiguration;
        public LicenseExpiryStatusAlerts(ICoreServer ownerServer, AEServerConfiguration serverConfiguration)
        {
            _OwnerServer = ownerServer;
            ServerConfiguration = serverConfiguration;
        }
        public override void CheckAndAddAlertIfRequired()
        {

            if (!string.IsNullOrEmpty(ServerConfiguration.AEEnterpriseLicenseKey))
            {
                string AEEntLicKey = "";
                MsiHelper.DecryptString(ServerConfiguration.AEEnterpriseLicenseKey, out AEEntLicKey );
                CheckAndAddLicenseAlertIfRequired(AEEntLicKey, "Anti-Executable Enterprise");
            }
            if (!string.IsNullOrEmpty(ServerConfiguration.AEServerLicenseKey))
            {
                string AEServerLicKey = "";
                MsiHelper.DecryptString(ServerConfiguration.AEServerLicenseKey, out AEServerLicKey);
                CheckAndAddLicenseAlertIfRequired(AEServerLicKey, "Anti-Executable Server Enterprise");
            }
        }

        /// <summary>
        /// Only the exact product name "Anti-Executable Enterprise" selects the Enterprise fire
        /// time. Any other name uses the Server Enterprise fire time.
        /// </summary>
        private void CheckAndAddLicenseAlertIfRequired(string licenseKey, string productName)
        {
            LicenseStatus licenseStatus = GetLicenseStatus(licenseKey);
            if (licenseStatus == LicenseStatus.Valid) 
            {
               return;
            }


            AlertInfo aobjAlertInfo = null;
            bool isEnterpriseLic = productName.Equals("Anti-Executable Enterprise");
            DateTime dtLastFireTime =  isEnterpriseLic ? 
                         ServerConfiguration.AlertsConfiguration.EnterpriseLicenseAlertLastFireTime : ServerConfiguration.AlertsConfiguration.ServerEntLicenseAlertLastFireTime;
            double iTotalHours = 0;
            double iScheduleTime = 0;
            TimeSpan timeDiff = DateTime.Now - dtLastFireTime;
            iTotalHours = timeDiff.TotalHours;
            iScheduleTime = ServerConfiguration.AlertsConfiguration.ScheduleTime.TotalHours;
            // Throttling example: with a 24-hour schedule and a last alert 10 hours ago, 24 > 10
            // returns without an alert. At 24 hours or more, the alert can fire.
            if(iScheduleTime > iTotalHours )
            {
                return;
            }
            // if license has expired
            if (licenseStatus == LicenseStatus.Expired)
            {
                // add alert for license expire
                aobjAlertInfo = new AlertInfo(new AlertModelId(AELoadinConstants.AEProductId, (int)AEAlertStatus.AEStatusLicenseExpired),
                                    new List<WorkstationId>(),
                                    string.Format(AEResourceManager.GetString("tag_alert_LicenseHasExpireDesc"), productName));


            }
            // if license is about to expire in 30 days
            else if (licenseStatus == LicenseStatus.AboutToExipre)
            {
                // add alert for license about to expire
                aobjAlertInfo = new AlertInfo(new AlertModelId(AELoadinConstants.AEProductId, (int)AEAlertStatus.AEStatusLicenseExpired),
                                     new List<WorkstationId>(),
                                     string.Format(AEResourceManager.GetString("tag_alert_LicenseWillExpireDesc"), productName));
            }

            if (aobjAlertInfo != null)
            {
                AddAlert(aobjAlertInfo, isEnterpriseLic);
            }

        }

        /// <summary>
        /// A key that is empty or fails validation reports Valid, so it never raises an alert. A
        /// valid key with no expiry date is also Valid.
        /// </summary>
        private LicenseStatus GetLicenseStatus(string licenseKey)
        {
            LicenseStatus  license_status = LicenseStatus.Valid;
            LicenseValidator licenseValidator = new LicenseValidator();
            if (!string.IsNullOrEmpty(licenseKey) && licenseValidator.IsLicenseKeyValid(licenseKey))
            {
                if (licenseValidator.IsLicenseHasExpiryDate)
                {
                    if (licenseValidator.IsLicenseExpired)
                    {
                        license_status = LicenseStatus.Expired;
                    }
                    else
                    {
                        // Days left are truncated to a whole number, and only exactly 30 counts as
                        // about to expire. For example, 30.9 days gives 30 and counts, while 31.2
                        // gives 31 and 29.5 gives 29, which do not.
                        int iTotalDaysLeft = (int)((licenseValidator.ExpiryDate - DateTime.Now).TotalDays);
                        if (iTotalDaysLeft == 30)
                        {
                            license_status = LicenseStatus.AboutToExipre;
                        }
                    }
                }
            }
            return license_status;
        }
        /// <summary>
        /// The fire time is set in memory right after the alert is added. It is saved only if a
        /// lock is obtained. A null lock skips the save, so the new time is not stored in the
        /// configuration.
        /// </summary>
        private void AddAlert(AlertInfo alertInfo, bool bEnterprise)
        {
            try
            {

                _OwnerServer.AlertsManager.AddAlert(alertInfo);
                if (bEnterprise)
                {
                    ServerConfiguration.AlertsConfiguration.EnterpriseLicenseAlertLastFireTime = DateTime.Now;
                }
                else
                {
                    ServerConfiguration.AlertsConfiguration.ServerEntLicenseAlertLastFireTime  = DateTime.Now;
                }

                LockId nLockId = _OwnerServer.Lock(ServerConfiguration);
                if (nLockId != null)
                {
                    _OwnerServer.SaveConfiguration(nLockId, ServerConfiguration);
                    _OwnerServer.Unlock(nLockId, ServerConfiguration);
                }
            }
            catch (Exception ex)
            {
                _Tracer.Error("Got exception in LicenseExpiryStatusAlerts.AddAlert().", ex);
            }
        }
    }
}
