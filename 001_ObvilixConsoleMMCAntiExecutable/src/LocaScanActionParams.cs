/*
 * Serializable task-action parameters for a scan. On top of the TaskActionParams base they hold a
 * scan priority, a ScanDll value, a task time-out period and FaveScanLimit. Clone goes through the
 * copy constructor, so each copy gets its own values and tracer.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;


namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable]
    class LocaScanActionParams : TaskActionParams
    {
        private Tracing m_tracer;
        private ActionId m_actionId;
        private int m_iScanPriority;
        private int m_iScanDll;
        private double m_TaskTimeOutPeriod;
        private int m_iFaveScanLimit;
        /// <summary>
        /// The last argument, i_iNotInstallIFoldScan, is stored as FaveScanLimit; no value is
        /// range-checked.
        /// </summary>
        public LocaScanActionParams(ActionId action, int i_ScanPriority , int i_ScanDll, double i_TaskTimeOutPeriod ,int i_iNotInstallIFoldScan)
            : base(action)
        {
            m_actionId = action;
            m_iScanPriority = i_ScanPriority;
            m_iScanDll = i_ScanDll;
            m_TaskTimeOutPeriod = i_TaskTimeOutPeriod;
            m_iFaveScanLimit = i_iNotInstallIFoldScan;
        }

        /// <summary>
        /// Copies the four scan settings from src after the base copy; the tracer is created here
        /// rather than taken from src.
        /// </summary>
        public LocaScanActionParams(LocaScanActionParams src):
            base(src)
        {
            m_tracer = new Tracing("AntiExecutableLoadin" , "WhiteListScanActionParams");
            m_iScanPriority = src.m_iScanPriority;
            m_iScanDll = src.m_iScanDll;
            m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;
            m_iFaveScanLimit = src.m_iFaveScanLimit;

        }

        /// <summary>
        /// Returns a new object rather than this, so changing the clone's properties leaves the
        /// source unchanged.
        /// </summary>
        public override TaskActionParams Clone()
        {
            return new LocaScanActionParams(this);
        }

        #region Properties
        
        public int ScanPriority
        {
            get
            {
                return m_iScanPriority;
            }
            set
            {
                m_iScanPriority = value;
            }
        }

        public int ScanDll
        {
            get
            {
                return m_iScanDll;
            }
            set
            {
                m_iScanDll = value;
            }
        }

        public double TaskTimeOutPeriod
        {
            get
            {
                return m_TaskTimeOutPeriod;
            }
            set
            {
                m_TaskTimeOutPeriod = value;
            }
        }

        public int FaveScanLimit
        {
            get
            {
                return m_iFaveScanLimit;
            }
            set
            {
                m_iFaveScanLimit = value;
            }
        }
        #endregion

    }
}
