// Stand-in for the MMC snap-in host (Microsoft.ManagementConsole): only what the suite's pages
// use. In MMC a property sheet shows each page's Control under its Title, enables Apply while the
// page is Dirty, and calls the On* and Query* methods as the sheet opens, applies, closes or is cancelled.
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    public abstract class PropertyPage
    {
        /// <summary>
        /// The caption of the page's tab.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// What the page shows.
        /// </summary>
        public Control Control { get; set; }

        /// <summary>
        /// True while the page holds changes not yet applied.
        /// </summary>
        public bool Dirty { get; set; }

        protected virtual void OnInitialize()
        {
        }

        /// <summary>
        /// Apply was pressed; false keeps the changes pending.
        /// </summary>
        protected virtual bool OnApply()
        {
            return true;
        }

        /// <summary>
        /// OK was pressed; false keeps the sheet open.
        /// </summary>
        protected virtual bool OnOK()
        {
            return OnApply();
        }

        /// <summary>
        /// Cancel was pressed; false keeps the sheet open.
        /// </summary>
        protected virtual bool QueryCancel()
        {
            return true;
        }

        protected virtual void OnCancel()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }
}
