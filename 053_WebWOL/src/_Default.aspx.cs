/*
 * Serves a wake-up page that lists managed workstations in a paged GridView, lets the user tick
 * rows, and sends the ticked set to the core through HandleWorkstationAction with the wake-up
 * action. Per-session state lives in a Parameters object kept in Session: the wakeup API, the core
 * loadin, the wake-up action and a dictionary of ticked machine ids to names that survives paging
 * and postbacks. Rows come either from ids passed in the "wks" request value or from the search
 * chosen in ComboFilter. Both paths go through GetManagedWorkstations, which also fills m_data for
 * row formatting. SaveCheckedRows copies page checkboxes into the dictionary, and InitCheckBoxes
 * copies them back after each bind. Page size and filter are kept in a cookie, and a timer re-runs
 * a group search after the server raises a groups-updated event.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using AjaxControlToolkit;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.WakeupApi.WakeupApi;

using Microsoft.Win32;
using System.Configuration;
using StatusItemId = Obvilix.Console.SDK.StatusItemId;
using Configuration = System.Configuration.Configuration;
using Obvilix.Console.SDK;
using Obvilix.Console.MMC;

using Obvilix.Core;
using Obvilix.Server.TaskProcessor;

namespace WebWOL
{
    public partial class _Default : System.Web.UI.Page
    {
        #region
      
        /// <summary>
        /// Status item key that FormatCoreEventId reads from a workstation's status, so the event
        /// display string can also reflect the status flags.
        /// </summary>
        public StatusItemId m_sidWksStatusFlags = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "StatusFlags");

        /// <summary>
        /// Cookie lifetime in days; SetCookies adds it to the current time to get the expiry.
        /// </summary>
        const ushort m_cookiesExpiryInDays = 30;
        const string m_cookieName = "UserSettings";
        /// <summary>
        /// Sub-key names inside the settings cookie. SetCookies writes these four keys and
        /// SetSearchControlsToLastSavedSearch reads them, so both must use the same names.
        /// </summary>
        const string m_numberOfRows = "numberOfRows";
        const string m_FilterValue = "FilterValue";
        const string m_Multipurpose1 = "Multipurpose1";
        const string m_Multipurpose2 = "Multipurpose2";
        #region Nested Classes
        /// <summary>
        /// Cell indices into grdWks rows. GrdWks_OnRowDataBound reads
        /// Cells[(int)ColPosition.ipaddresses], so these values must follow the column order of the
        /// grid.
        /// </summary>
        public enum ColPosition
        {
            machineId = 0,
            ipaddresses = 1,
            macaddresses = 2,
            machineName = 3,
            lastcoreevent = 4,
            relay = 5
        };

        /// <summary>
        /// The numeric values double as RadioButtonListUsrOrAll indices, so userWks must stay 0 and
        /// allManaged 1 to line up with the list items.
        /// </summary>
        public enum WksSelection
        {
            userWks,  //selected from user settings (for Agent Deploy)
            allManaged  // all managed computers (previously selected or not selected in user settings)
        };

        private class WolTaskProcessor : TaskProcessorHelper
        {
            public WolTaskProcessor(WcfObjectFactory factory) : base(factory, (ICoreConsole)null)
            {
            }

            protected override void SynchronizeTaskCache(int delayBetweenNotifications)
            {
            }
        }

        /// <summary>
        /// Per-session state held in Session["Parameters"]. The page object is rebuilt on every
        /// request, so anything that must outlive one request, such as the ticked workstations, is
        /// kept here.
        /// </summary>
        private class Parameters
        {
            public WebWakeupImpl wakeupApi = null;
            public CoreLoadin coreLoadin = null;
            public ActionInfo wakeUpActionInfo = null;
            /// <summary>
            /// Ticked workstations keyed by machine id, with the machine name as value. Entries
            /// from other grid pages stay because SaveCheckedRows only adds or removes the ids of
            /// rows on the current page.
            /// </summary>
            public Dictionary<string, string> selectedWks = new Dictionary<string, string>();
            public bool initDone = false;
            /// <summary>
            /// Set by the server's groups-updated event and cleared by OnRefreshTimerTick, which
            /// polls it on each tick.
            /// </summary>
            public bool AreWorkstationGroupsUpdated = false;
            /// <summary>
            /// Group text of the latest group search. The timer only re-runs the search while the
            /// filter box still holds this same text.
            /// </summary>
            public string LastSearchedGroup = String.Empty;
        }
        /// <summary>
        /// Loaded from Session at the start of Page_Load, which runs before the control event
        /// handlers that use it.
        /// </summary>
        private Parameters prm = null;

        #endregion

        #endregion
        /// <summary>
        /// Created anew in Page_Load on each request; every handler that traces uses this instance.
        /// </summary>
        Tracing m_tracer;
        /// <summary>
        /// Workstation status by id. It is filled through the ref argument of
        /// GetManagedWorkstations during a bind and read by FormatCoreEventId while rows are
        /// formatted. As a page field it is null on each new request until a query fills it.
        /// </summary>
        private Dictionary<WorkstationId, WorkstationStatus> m_data;

        /// <summary>
        /// Runs on every request. It hides the error controls and restores or creates the session
        /// Parameters. On the first load it also builds the combos, applies the cookie settings and
        /// binds the grid for the configured mode.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            m_tracer = new Tracing("CoreServer", "WebWOL");
            SetUpCtrlVisibility();

            prm = (Parameters)Session["Parameters"];
            if (prm == null)
            {
                Session["Parameters"] = prm = new Parameters();
            }

            if (prm.initDone == false)
            {
                //1. Init the wakeup API
                WebWakeupImpl sdkWakeup = new WebWakeupImpl();

                //2. Get the ServerStandin object 
                ServerStandin standIn = sdkWakeup.Standin;
                standIn.GroupsManagerUpdatedEvent += serverStandin_GroupsManagerUpdatedEvent;
                prm.wakeupApi = sdkWakeup;
                prm.initDone = true;
                prm.wakeUpActionInfo = sdkWakeup.Parameters.wakeUpActionInfo;
                prm.coreLoadin = standIn.coreLoadin;
                Session["Parameters"] = prm;
            }

            if (!IsPostBack)
            {
                // The "Debug" application value is cast to bool only when present; when true, a
                // red notice is appended to the text of the second radio item.
                if (Application.Get("Debug") != null && (bool)Application.Get("Debug"))
                {
                    const string debugLabel = "<div><span style='color:red; text-decoration:blink'> DEBUG mode !!!</span></div>";
                    RadioButtonListUsrOrAll.Items[1].Text += debugLabel;
                }
				UpdateWksCounter();
                // Order matters here: both combos must be filled before LoadUserSettings, which
                // reads ComboMaxRows.Items[0] and ComboFilter.Items[0] and selects items by their
                // text.
                InitAvailableRowCountsPerPage();
                InitComboFilter();
                LoadUserSettings();
                RenameGridColumns();
                // The mode comes from the web.config setting, not from the cookie, so every first
                // load starts in the configured mode.
                RadioButtonListUsrOrAll.SelectedIndex = InitWksFilter();

                if (RadioButtonListUsrOrAll.SelectedIndex == (int)WksSelection.userWks)
                {
                    EnableSearchFilters(false);
                    grdWks.EmptyDataText = GetLocalResourceObject("NoWks").ToString();
                    GetUserWorkstations();
                }
                else //all managed computers
                {
                    EnableSearchFilters(true);
                    grdWks.EmptyDataText = GetLocalResourceObject("NoRecords.EmptyDataText").ToString();
                    SearchWks();
                }
                //enable/disable wakeup/refresh buttons
                bool enable = prm.selectedWks.Count > 0;
                // The selection dictionary can already hold entries from earlier requests in this
                // session, so the buttons follow its count rather than always starting disabled.
                EnableWakeupRefreshButtons(enable);
            }
            // On postbacks only the empty-grid message is reset to match the current mode; the
            // grid itself is rebound by whichever event handler runs.
            if(IsPostBack)
            {
                if (RadioButtonListUsrOrAll.SelectedIndex == (int)WksSelection.userWks)
                    grdWks.EmptyDataText = GetLocalResourceObject("UserWorkstationRefresh").ToString();
                else
                    grdWks.EmptyDataText = GetLocalResourceObject("NoRecords.EmptyDataText").ToString();
            }
        }

        // This method is called on an interval 
        // (as set on this page's RefreshTimer's Interval attribute)
        protected void OnRefreshTimerTick(object sender, EventArgs e)
        {
            if (prm.AreWorkstationGroupsUpdated)
            {
                // the workstation groups were updated - refresh the grid
                prm.AreWorkstationGroupsUpdated = false;
                // Only a grid showing a group search for the same group text is refreshed. In
                // every other case the flag is just cleared and the grid stays as it is.
                if (ComboFilter.SelectedItem.Value == "WorkstationGroupFilterItem" && TextBoxMultiPurpose1.Text == prm.LastSearchedGroup)
                {
                    // the page has a Grid with a checked box column.  when the grid is
                    // refresh - everything get unchecked.  we need to remember what 
                    // was checked and restore after a refresh
                    var prevSelectedWks = new Dictionary<string, string>(prm.selectedWks);
                    // ButtonSearch_Click clears prm.selectedWks and unchecks every row, which is
                    // why the copy above is taken before this call.
                    ButtonSearch_Click(sender, e); // this refreshes the grid
                    // go through the grid and for each row, it the machine id is one which
                    // we we selected before, check the row box again
                    foreach (GridViewRow row in grdWks.Rows)
                    {
                        // Each row's DataKeys entry must carry MachineId, so the grid's data keys
                        // have to include that field.
                        var machineId = (string)grdWks.DataKeys[row.RowIndex].Values["MachineId"];
                        if (prevSelectedWks.ContainsKey(machineId))
                        {
                            var cb = (CheckBox)row.FindControl("SelectWks");
                            cb.Checked = true;
                        }
                    }

                    // this will make sure our grid knows about what is selected so that the
                    // wakeup button will be enabled.  also if we have more than one page 
                    // combine what we already had selected plus whatever we come up with from
                    // the the rows on the current page.
                    SelectWks_OnCheckedChanged(sender, e);
                }
            }
        }

        void serverStandin_GroupsManagerUpdatedEvent(object sender, EventArgs e)
        {
            prm.AreWorkstationGroupsUpdated = true;
        }

        /// <summary>
        /// Switching mode clears the whole selection, resets the counter and disables the wake-up
        /// buttons, then rebinds the grid for the newly chosen mode.
        /// </summary>
        protected void RadioButtonListUsrOrAll_SelectedIndexChanged(Object sender, EventArgs e)
        {
            if (prm != null)
            {
                ResetSelectedWorkstationsList();
                UpdateWksCounter();
                EnableWakeupRefreshButtons(false);
            }

            // Any index other than 0 takes the default branch and runs a search.
            WksSelection selection = (WksSelection)RadioButtonListUsrOrAll.SelectedIndex;
            switch (selection)
            {
                case WksSelection.userWks:
                    EnableSearchFilters(false);
                    GetUserWorkstations();
                    
                    break;

                default:
                    EnableSearchFilters(true);
                    SearchWks();
                    break;
            }
        }

        /// <summary>
        /// Runs after every DataBind, so rows are re-checked from the session selection whichever
        /// path bound the grid.
        /// </summary>
        protected void GrdWks_OnDataBound(Object sender, EventArgs e)
        {
            InitCheckBoxes();
        }

        /// <summary>
        /// A DataSource set in code is not kept across postbacks, so the new page index is applied
        /// and the data is fetched and bound again for the current mode.
        /// </summary>
        protected void GrdWks_OnPageIndexChanging(Object sender, GridViewPageEventArgs e)
        {
            grdWks.PageIndex = e.NewPageIndex;
            WksSelection selection = (WksSelection)RadioButtonListUsrOrAll.SelectedIndex;
            switch (selection)
            {
                case WksSelection.userWks:
                    GetUserWorkstations();
                    break;
                default:
                    SearchWks();
                    break;
            }
        }

        protected void GrdWks_OnRowDataBound(Object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                string ipaddr = e.Row.Cells[(int)ColPosition.ipaddresses].Text;
                ipaddr = ipaddr.Replace(" ", "");
                ipaddr = ipaddr.Replace(";", "; ");
                if (ipaddr != String.Empty)
                {
                    ipaddr = System.Text.RegularExpressions.Regex.Replace(ipaddr, @"[~!@#$%^*()_+{}|\\/,?]", ", ");
                    e.Row.Cells[(int)ColPosition.ipaddresses].Text = ipaddr;
                }
            }
        }

        /// <summary>
        /// Applies the header checkbox state to every row on the current page, then merges those
        /// rows into the session selection; rows on other pages keep their state.
        /// </summary>
        protected void SelectAll_OnCheckedChanged(Object sender, EventArgs e)
        {
            bool isChecked = ((CheckBox)sender).Checked;
            foreach (GridViewRow row in grdWks.Rows)
            {
                var cb = row.FindControl("SelectWks") as CheckBox;
                if (cb != null)
                {
                    cb.Checked = isChecked;
                }
            }
            SaveCheckedRows();
            bool enable = prm.selectedWks.Count > 0;
            EnableWakeupRefreshButtons(enable);
            UpdateWksCounter();
            UpdateOtherUpdatePanels();
        }

        /// <summary>
        /// Handles a single row checkbox. OnRefreshTimerTick also calls it after restoring checks,
        /// so the selection, buttons and counter catch up.
        /// </summary>
        protected void SelectWks_OnCheckedChanged(Object sender, EventArgs e)
        {
            int rowsSelected = SelectedPageRowsCount();
            var cb = grdWks.HeaderRow.FindControl("SelectAll") as CheckBox;
            if (cb != null)
            {
                // The header box is checked when every row on this page is checked. A full page
                // means the count equals PageSize; a short last page means it equals Rows.Count.
                // With page size 15 and 7 rows on the last page, 7 checked rows check the header.
                if (rowsSelected > 0 && (rowsSelected == grdWks.PageSize || rowsSelected == grdWks.Rows.Count))
                {
                    cb.Checked = true;
                }
                else
                {
                    cb.Checked = false;
                }
            }
            SaveCheckedRows();
            bool enable = prm.selectedWks.Count > 0;
            EnableWakeupRefreshButtons(enable);
            UpdateWksCounter();
            UpdateOtherUpdatePanels();
        }

        /// <summary>
        /// Asks each of these UpdatePanels to re-render in the current asynchronous postback, so
        /// the buttons and the selection count outside the grid's panel show the new state.
        /// </summary>
        private void UpdateOtherUpdatePanels()
        {
            // update the panel that control the wakeup/refresh buttons
            UpdatePanelButtonWakeUp1.Update();
            UpdatePanelButtonWakeUp2.Update();

            // update the panel that shows the # of workstations selected
            UpdatePanelTextBoxSelectedCount.Update();
        }

        /// <summary>
        /// Counts checked rows on the current page only, not the whole session selection.
        /// </summary>
        protected int SelectedPageRowsCount()
        {
            int rowCount = 0;
            foreach (GridViewRow row in grdWks.Rows)
            {
                var cb = row.FindControl("SelectWks") as CheckBox;
                if (cb != null && cb.Checked)
                {
                    rowCount++;
                }
            }
            return rowCount;
        }

        /// <summary>
        /// Sends the whole session selection, across all pages, to the core as one present-tense
        /// wake-up action.
        /// </summary>
        protected void ButtonWakeUp_OnClick(Object sender, EventArgs e)
        {
            List<WorkstationInfo> taskedWorkstationList = GetWksToEnqueeTask();

            try
            {
                var coreLoadin = prm.coreLoadin;
                coreLoadin.HandleWorkstationAction(prm.wakeUpActionInfo, new TaskWorkstations(taskedWorkstationList), ETaskTense.Present);
            }
            catch (System.IO.PipeException pipeExc)
            {
                // Every failure type shows the same pipe error and warning and logs the exception.
                // None is rethrown, so the page still renders.
                PipeError.Visible = true;
                PipeWarning.Visible = true;
                m_tracer.Error("Obvilix Web Console can't communicate with Obvilix Core Console service.", pipeExc);
            }
            catch (ConsoleCommunicationException coreCommExc)
            {
                PipeError.Visible = true;
                PipeWarning.Visible = true;
                m_tracer.Error("Obvilix Web Console can't communicate with Obvilix Core Console service.", coreCommExc);
            }
            catch (Exception exc)
            {
                PipeError.Visible = true;
                PipeWarning.Visible = true;
                m_tracer.Error("Obvilix Web Console can't communicate with Obvilix Core Console service.", exc);
            }
        }

        /// <summary>
        /// Reads the comma-separated "wks" request value; for example "a, b" yields "a" and "b"
        /// after trimming. Without the value the list is empty, and GetUserWorkstations then binds
        /// nothing.
        /// </summary>
        private List<string> GuidsFromUrl()
        {
            var guidList = new List<string>{};
            var wksGuids = Request["wks"];
            if (wksGuids != null)
            {
                string[] guids = wksGuids.Split(',');
                foreach (string s in guids)
                {
                    string guid = s.Trim();
                    if (s != string.Empty)
                    {
                        guidList.Add(guid);
                    }
                }
            }
            return guidList;
        }

        /// <summary>
        /// Sets the radio list from configuration and returns the chosen index, so Page_Load ends
        /// up assigning the same index again.
        /// </summary>
        private int InitWksFilter()
        {
            if (GetSettingsForWksRadioButtons() == WksSelection.allManaged)
                RadioButtonListUsrOrAll.SelectedIndex = (int)WksSelection.allManaged;
            else
                RadioButtonListUsrOrAll.SelectedIndex = (int)WksSelection.userWks;

            return RadioButtonListUsrOrAll.SelectedIndex;
        }

        /// <summary>
        /// Reads the ShowAllManagedWorkstations flag from the site's appSettings: true maps to
        /// allManaged and false to userWks. A missing key, a value Boolean.Parse rejects or an
        /// unreadable configuration lands in the catch, is logged and yields userWks.
        /// </summary>
        private WksSelection GetSettingsForWksRadioButtons()
        {
            WksSelection retVal = WksSelection.userWks;

            try
            {
                string appSettingKey = EWebAppFlags.ShowAllManagedWorkstations.ToString();
                Configuration config = WebConfigurationManager.OpenWebConfiguration("~");
                var appSettingsSect = config.GetSection("appSettings") as AppSettingsSection;

                if (appSettingsSect != null)
                {
                    bool allComputersSetting = Boolean.Parse(appSettingsSect.Settings[appSettingKey].Value);
                    switch (allComputersSetting)
                    {
                        case (false):
                            retVal = WksSelection.userWks;
                            break;
                        case (true):
                            retVal = WksSelection.allManaged;
                            break;
                        default:
                            throw new Exception("Workstation filter selection is out of range.");
                    }
                }
                return retVal;
            }
            catch (Exception e)
            {
                m_tracer.Error("Can not read the config file", e);
                return retVal;
            }
        }

        /// <summary>
        /// Binds the grid to the workstations whose ids came with the request. With no ids the
        /// DataSource is left unset, and DataBind shows the empty-data text.
        /// </summary>
        private DataTable GetUserWorkstations()
        {
            DataTable dt = new DataTable();

            // get the wks guids from the url if they exist
            var guidList = GuidsFromUrl();
            if (guidList.Count > 0)
            {
                // Queries by the listed ids; the ref argument refills m_data so FormatCoreEventId
                // can later look up each row's status.
                dt = prm.wakeupApi.GetManagedWorkstations(ManagedWksFiler.WksList, guidList, null, ref m_data);
                m_tracer.Trace("In GetUserWorkstations() returns # of workstations: " + dt.Rows.Count);
                // A table with no rows or only one column is neither renamed nor used as the data
                // source.
                if (dt.Rows.Count > 0 && dt.Columns.Count > 1)
                {
                    RenameDataSourceColumns(dt);
                }

                if (dt.Rows.Count > 0 && dt.Columns.Count > 1)
                {
                    grdWks.DataSource = dt;
                }
            }

            grdWks.DataBind();
            return dt;
        }

        /// <summary>
        /// Replaces the grid headers Name, IpAddresses, MacAddress and LastCoreEvent with the
        /// display names of the matching core status items. When no status item matches, the header
        /// gets the status item id text instead. The switch compares exact header texts, so a
        /// header renamed in the markup is no longer replaced.
        /// </summary>
        private void RenameGridColumns()
        {
            // Get the display name from the core for these columns
            string machineNameText = "MachineName";
            string ipAddressesText = "IpAddresses";
            string macAddressesText = "MacAddresses";
            string lastCoreEventText = "LastCoreEvent";

            var coreLoadin = prm.coreLoadin;
            foreach (StatusItemInfo statusItemInfo in coreLoadin.StatusInfo)
            {
                // out of the keys and values used for machinename, etc
                if (statusItemInfo.StatusItemId.ToString().Equals("MachineName"))
                {
                    machineNameText = statusItemInfo.DisplayName;
                }
                else if (statusItemInfo.StatusItemId.ToString().Equals("IpAddresses"))
                {
                    ipAddressesText = statusItemInfo.DisplayName;
                }
                else if (statusItemInfo.StatusItemId.ToString().Equals("MacAddresses"))
                {
                    macAddressesText = statusItemInfo.DisplayName;
                }
                else if (statusItemInfo.StatusItemId.ToString().Equals("LastCoreEvent"))
                {
                    lastCoreEventText = statusItemInfo.DisplayName;
                }
            }
            foreach (DataControlField field in grdWks.Columns)
            {
                switch (field.HeaderText)
                {
                    case "Name":
                        field.HeaderText = machineNameText;
                        break;
                    case "IpAddresses":
                        field.HeaderText = ipAddressesText;
                        break;
                    case "MacAddress":
                        field.HeaderText = macAddressesText;
                        break;
                    case "LastCoreEvent":
                        field.HeaderText = lastCoreEventText;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the core display name for a status item id, or the id itself when the loadin is
        /// null or no item matches. For example, an unknown id "Foo" comes back as "Foo".
        /// </summary>
        protected string FormatHeader(string origName)
        {
            var coreLoadin = prm.coreLoadin;
            if (coreLoadin != null)
            {
                foreach (StatusItemInfo statusItemInfo in coreLoadin.StatusInfo)
                {
                    if (statusItemInfo.StatusItemId.ToString().Equals(origName))
                    {
                        return statusItemInfo.DisplayName;
                    }
                }
            }
            return origName;
        }

        /// <summary>
        /// Builds a row's event text from its core event and from the workstation's status flags in
        /// m_data. A null m_data or a DBNull event gives an empty string. When the workstation or
        /// its flags are missing, an error is traced and the text is built without flags.
        /// </summary>
        protected string FormatCoreEventId(object eventId, object machineId)
        {
            if( m_data == null )
            {
                return string.Empty;
            }
            string formattedString = String.Empty;
            if (!(eventId is System.DBNull))
            {
                var coreLoadin = prm.coreLoadin;
                //get the status flags
                WorkstationStatus status = null;
                WorkstationId wksId = new WorkstationId(machineId.ToString());
                if (m_data.ContainsKey(wksId))
                {
                    status = m_data[wksId];
                }
                if (status != null)
                {
                    StatusItem statusItem = status[m_sidWksStatusFlags];
                    if (statusItem.Value is System.DBNull || statusItem.Value == null)
                    {
                        m_tracer.Error("Could not read status flags for Core.");
                        formattedString = coreLoadin.GetCoreAgentEventDisplayString((ECoreAgentEvent)eventId);
                    }
                    else
                    {
                        formattedString = coreLoadin.GetCoreAgentEventDisplayString((ECoreAgentEvent)eventId, (ObvilixStatusFlags)statusItem.Value);
                    }
                }
                else
                {
                    m_tracer.Error("Could not get workstation status for workstation id " + wksId);
                    formattedString = coreLoadin.GetCoreAgentEventDisplayString((ECoreAgentEvent)eventId);
                }
            }
            return formattedString;
        }

        /// <summary>
        /// Picks the relay column image: DBNull or 0 gives the not-relay image, and any other
        /// integer gives the relay image.
        /// </summary>
        protected string SetImage(object flag)
        {
            string relayYesImage = "~/Images/Relay.jpg";
            string relayNoImage = "~/Images/IsNotRelay.gif";

            if(flag is System.DBNull || (int)flag == 0)
                return relayNoImage;
            else
                return relayYesImage;
        }

        /// <summary>
        /// Sets the watermark text of the search boxes for the chosen filter. Only the IP range
        /// filter uses both boxes, so only that case sets Watermark2. Its texts come from the
        /// IPFrom and IPTo resources, or a blank when a resource is missing.
        /// </summary>
        protected void Watermark(object sender , EventArgs e)
        {
            switch (ComboFilter.SelectedItem.Value)
            {
                case "WorkstationFilterItem":
                case "MacAddressFilterItem":
                case "WorkstationGroupFilterItem":
                    Watermark1.WatermarkText = " ";
                    break;
                case "IPRangeFilterItem":
                    string textFrom, textTo;
                    textFrom = GetLocalResourceObject("IPFrom") != null ? GetLocalResourceObject("IPFrom").ToString() : " ";
                    textTo = GetLocalResourceObject("IPTo")     != null ? GetLocalResourceObject("IPTo").ToString() : " ";
                    Watermark1.WatermarkText = textFrom;
                    Watermark2.WatermarkText = textTo;
                    break;
                default:
                    m_tracer.Assert(false, "Unknown item text ID for selected text in combo filter.");
                    Watermark1.WatermarkText = " ";
                    break;
            }            
        }

        /// <summary>
        /// Example: a 52-character name keeps only its last 5 characters, and names of 47
        /// characters or fewer are left unchanged.
        /// </summary>
        private void RenameDataSourceColumns(DataTable dt)
        {
            // column names longer than 47 chars carry a 47 char prefix; keep what follows it
            if (dt != null)
            {
                foreach (DataColumn column in dt.Columns)
                {
                    if (column.ColumnName.Length > 47)
                    {
                        column.ColumnName = column.ColumnName.Substring(47);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the session selection into WorkstationInfo objects, taking the id from each key
        /// and the name from each value. An empty selection yields an empty list.
        /// </summary>
        private List<WorkstationInfo> GetWksToEnqueeTask()
        {
            var workstationList = new List<WorkstationInfo>();
            var dict = prm.selectedWks;
            foreach (KeyValuePair<string, string> wks in dict)
            {
                string wksGuid = wks.Key;
                string wksName = wks.Value;
                var id = new WorkstationId(wksGuid);
                var info = new WorkstationInfo(id, wksName);
                workstationList.Add(info);
            }
            return workstationList;
        }

        /// <summary>
        /// Syncs the session selection with the current page's checkboxes. A checked row is added
        /// once and an unchecked row is removed, while ids from other pages stay. A DBNull machine
        /// name is stored as an empty string.
        /// </summary>
        private void SaveCheckedRows()
        {
            var dict = prm.selectedWks;

            foreach (GridViewRow row in grdWks.Rows)
            {
                string currentMachineId = (string)grdWks.DataKeys[row.RowIndex].Values["MachineId"];
                string currentMachineName = string.Empty;
                if (!(grdWks.DataKeys[row.RowIndex].Values["MachineName"] is System.DBNull))
                {
                    currentMachineName = (string)grdWks.DataKeys[row.RowIndex].Values["MachineName"];
                }
                bool isChecked = ((CheckBox)row.FindControl("SelectWks")).Checked;
                if (isChecked)
                {
                    if (!dict.ContainsKey(currentMachineId)) dict.Add(currentMachineId, currentMachineName);
                }
                else
                {
                    if (dict.ContainsKey(currentMachineId)) dict.Remove(currentMachineId);
                }
            }
        }

        /// <summary>
        /// The reverse of SaveCheckedRows: after a bind, it checks each row whose MachineId is in
        /// the session selection. It checks the header too when the checked count fills the page or
        /// equals the row count.
        /// </summary>
        private void InitCheckBoxes()
        {
            var dict = prm.selectedWks;
            int counter = 0;
            foreach (GridViewRow row in grdWks.Rows)
            {
                string currentMac = (string)grdWks.DataKeys[row.RowIndex].Values["MachineId"];
                if (dict.ContainsKey(currentMac))
                {
                    counter++;
                    var cb = row.FindControl("SelectWks") as CheckBox;
                    cb.Checked = true;
                }
            }
            if (counter > 0 && (counter == grdWks.PageSize || counter == grdWks.Rows.Count))
            {
                var cb = grdWks.HeaderRow.FindControl("SelectAll") as CheckBox;
                cb.Checked = true;
            }
        }

        /// <summary>
        /// Rebinds the grid for the current mode. In all-managed mode the search controls are first
        /// reset from the settings cookie, so the search runs with the cookie's values.
        /// </summary>
        protected void btnUpdate_Click(object sender, EventArgs e)
        {
            grdWks.EmptyDataText = GetLocalResourceObject("NoWks").ToString();
            if (RadioButtonListUsrOrAll.SelectedIndex == (int)WksSelection.userWks)
            {
                EnableSearchFilters(false);
                GetUserWorkstations();
            }
            else
            {
                SetSearchControlsToLastSavedSearch();
                SearchWks();
            }
        }

        /// <summary>
        /// Called at the start of every request, so error messages only show for the request that
        /// produced them.
        /// </summary>
        private void SetUpCtrlVisibility()
        {
            ErrorPlaceholder.Visible = false;
            PipeError.Visible = false;
            PipeWarning.Visible = false;
        }

        /// <summary>
        /// Without the settings cookie, it writes one with the first row count, the first filter
        /// item and empty texts, and applies that row count. With the list built in
        /// InitAvailableRowCountsPerPage, that default is 15 rows. When the cookie exists, the
        /// controls are restored from it instead.
        /// </summary>
        private void LoadUserSettings()
        {
            if(Request.Cookies[m_cookieName] == null)
            {
                //arbitrary set of defaults if user cookie doesn't exist
                ushort defaultRows = ushort.Parse(ComboMaxRows.Items[0].Text);
                SetCookies(m_cookieName, defaultRows, ComboFilter.Items[0].Text, string.Empty, string.Empty, m_cookiesExpiryInDays);
                grdWks.PageSize = defaultRows;
                ListItem item = ComboMaxRows.Items.FindByText(defaultRows.ToString());
                if (item != null)
                {
                    ComboMaxRows.ClearSelection();
                    item.Selected = true;
                }
                SetIPRangeControlVisibility();
            }
            else
            {
                SetSearchControlsToLastSavedSearch();
            }
        }

        protected void ComboMaxRows_SelectedIndexChanged(Object sender, EventArgs e)
        {
            SaveFilter();
        }

        /// <summary>
        /// Applies the selected row count as the grid's page size and rebinds the data for the
        /// current mode. The combo only holds the fixed counts added in
        /// InitAvailableRowCountsPerPage.
        /// </summary>
        private void SaveFilter()
        {
            //assuming all these values are valid, no try catch
            ushort numberOfRows = ushort.Parse(ComboMaxRows.SelectedItem.Text);
            grdWks.PageSize = numberOfRows;
            WksSelection selection = (WksSelection)RadioButtonListUsrOrAll.SelectedIndex;
            switch (selection)
            {
                case WksSelection.userWks:
                    GetUserWorkstations();
                    break;

                default:
                    SearchWks();
                    break;
            }
        }

        /// <summary>
        /// Writes all four settings into one cookie. Setting it on Request.Cookies as well as
        /// Response.Cookies lets code later in the same request read the new values before the
        /// browser sends them back.
        /// </summary>
        private void SetCookies(string cookieName, ushort numberOfRows, string filterValue, string multiPurpose1, string multiPurpose2, ushort cookiesExpiryInDays )
        {
            HttpCookie cookie = new HttpCookie(cookieName);
            cookie.Values[m_FilterValue] = filterValue;
            cookie.Values[m_Multipurpose1] = multiPurpose1;
            cookie.Values[m_Multipurpose2] = multiPurpose2;
            cookie.Values[m_numberOfRows] = numberOfRows.ToString();
            cookie.Expires = DateTime.Now.AddDays(cookiesExpiryInDays);
            Request.Cookies.Set(cookie);
            Response.Cookies.Set(cookie);
        }

        /// <summary>
        /// Order matters: LoadUserSettings takes the first item, 15, as the default page size.
        /// </summary>
        private void InitAvailableRowCountsPerPage()
        {
            ComboMaxRows.Items.Add(new ListItem("15"));
            ComboMaxRows.Items.Add(new ListItem("50"));
            ComboMaxRows.Items.Add(new ListItem("100"));
            ComboMaxRows.Items.Add(new ListItem("250"));
            ComboMaxRows.Items.Add(new ListItem("500"));
        }

        /// <summary>
        /// The item values are fixed keys that SearchWks, Watermark and OnRefreshTimerTick compare
        /// against; only the visible text comes from resources.
        /// </summary>
        private void InitComboFilter()
        {
            ComboFilter.Items.Add(new ListItem(GetLocalResourceObject("WorkstationFilter").ToString(), "WorkstationFilterItem"));
            ComboFilter.Items.Add(new ListItem(GetLocalResourceObject("IPRangeFilter").ToString(), "IPRangeFilterItem"));
            ComboFilter.Items.Add(new ListItem(GetLocalResourceObject("MacAddressFilter").ToString(), "MacAddressFilterItem"));
            ComboFilter.Items.Add(new ListItem(GetLocalResourceObject("WorkstationGroupFilter").ToString(), "WorkstationGroupFilterItem"));
            ComboFilter.ClearSelection();
            ComboFilter.SelectedIndex = 0;
        }

        /// <summary>
        /// Changing the filter clears both text boxes, so a value typed for one filter type is not
        /// searched under another.
        /// </summary>
        protected void ComboFilter_SelectedIndexChanged(Object sender, EventArgs e)
        {
            SetIPRangeControlVisibility();
            TextBoxMultiPurpose1.Text = TextBoxMultiPurpose2.Text = string.Empty;
        }

        /// <summary>
        /// The second box is shown only for the IP range filter, and it is enabled or disabled
        /// together with the first box.
        /// </summary>
        private void SetIPRangeControlVisibility()
        {
            TextBoxMultiPurpose2.Visible = (ComboFilter.SelectedValue == "IPRangeFilterItem");
            TextBoxMultiPurpose2.Enabled = TextBoxMultiPurpose1.Enabled;
        }

        /// <summary>
        /// Clears the whole selection, not just this page, and applies the chosen page size.
        /// SaveFilter already rebinds for the current mode before the final SearchWks runs.
        /// </summary>
        protected void ButtonSearch_Click(object sender, EventArgs e)
        {
            // uncheck all rows
            if (grdWks != null && grdWks.HeaderRow != null)
            {
                var headerchkbox = grdWks.HeaderRow.FindControl("SelectAll") as CheckBox;
                if (headerchkbox != null)
                {
                    headerchkbox.Checked = false;
                    // Calling the handler directly unchecks every row on the page and also syncs
                    // the selection and the update panels.
                    SelectAll_OnCheckedChanged(headerchkbox, EventArgs.Empty);
                }
            }

            // clean up selected workstation list and button
            ResetSelectedWorkstationsList();
            UpdateWksCounter();
            EnableWakeupRefreshButtons(false);
            SaveFilter();

            // search in the database
            grdWks.EmptyDataText = GetLocalResourceObject("NoWks").ToString();
            SearchWks();
        }

        /// <summary>
        /// Runs the query chosen in ComboFilter and binds the result. An unknown filter value or
        /// any thrown exception is logged and returns without touching the grid. An invalid IP
        /// range shows an error label and binds an empty table.
        /// </summary>
        private void SearchWks()
        {
            DataTable dt = new DataTable();
            try
            {
                switch (ComboFilter.SelectedItem.Value)
                {
                    case "WorkstationFilterItem":
                        
                        // A blank name searches all managed workstations instead of filtering by
                        // name.
                        if (!string.IsNullOrEmpty(TextBoxMultiPurpose1.Text))
                        {
                            dt = prm.wakeupApi.GetManagedWorkstations(ManagedWksFiler.WksName, TextBoxMultiPurpose1.Text, null, ref m_data);
                            break;
                        }
                        dt = prm.wakeupApi.GetManagedWorkstations(ManagedWksFiler.AllWorkstations, TextBoxMultiPurpose1.Text, null, ref m_data);
                        break;
                    case "IPRangeFilterItem":
                        if (IPAddessesAreValid())
                        {
                            dt = prm.wakeupApi.GetManagedWorkstations(ManagedWksFiler.IPRange, TextBoxMultiPurpose1.Text, TextBoxMultiPurpose2.Text, ref m_data);
                        }
                        else
                        {
                            ErrorPlaceholder.Text = GetLocalResourceObject("WrongIPAddress").ToString();
                            ErrorPlaceholder.Visible = true;
                        }
                        break;
                    case "MacAddressFilterItem":
                        dt = prm.wakeupApi.GetManagedWorkstations(ManagedWksFiler.MACAddress, TextBoxMultiPurpose1.Text, null, ref m_data);
                        break;
                    case "WorkstationGroupFilterItem":
                        // Stored before the query, so the timer can tell whether the grid still
                        // shows this group.
                        prm.LastSearchedGroup = TextBoxMultiPurpose1.Text;
                        dt = prm.wakeupApi.GetManagedWorkstations(ManagedWksFiler.WksGroupName, TextBoxMultiPurpose1.Text, null, ref m_data);
                        break;
                    default:
                        m_tracer.Error("Unknow selection for a search filter.");
                        return;
                }
            }
            catch (Exception exc)
            {
                m_tracer.Error(exc.Message, exc);
                return;
            }

            if (dt.Rows.Count > 0 && dt.Columns.Count > 1)
            {
                RenameDataSourceColumns(dt);
            }
            
            grdWks.DataSource = dt;
            grdWks.DataBind();
        }

        private bool IPAddessesAreValid()
        {
            //both addresses need four octets and the same first two octets.
            string[] ipFrom = TextBoxMultiPurpose1.Text.Split(new string[] {"."}, StringSplitOptions.RemoveEmptyEntries);
            string[] ipTo =  TextBoxMultiPurpose2.Text.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            if (ipFrom.GetUpperBound(0) != 3 || ipTo.GetUpperBound(0) != ipFrom.GetUpperBound(0) || ipFrom[0] != ipTo[0] || ipFrom[1] != ipTo[1]) return false;
            return true;
        }

        /// <summary>
        /// Shows the size of the whole session selection, across all pages.
        /// </summary>
        private void UpdateWksCounter()
        {
            TextBoxSelectedCount.Text = prm.selectedWks.Count.ToString();
        }

        private void ResetSelectedWorkstationsList()
        {
            prm.selectedWks.Clear();
        }

        /// <summary>
        /// Both wake-up buttons, one in each button panel, are always kept in the same state.
        /// </summary>
        private void EnableWakeupRefreshButtons(bool enable)
        {
            ButtonWakeUp.Enabled = enable;
            ButtonWakeUp2.Enabled = enable;
        }

        /// <summary>
        /// Filters are disabled in user mode, where rows come from the request ids rather than from
        /// a search.
        /// </summary>
        private void EnableSearchFilters(bool enable)
        {
            ComboFilter.Enabled = enable;
            TextBoxMultiPurpose1.Enabled = enable;
            SetIPRangeControlVisibility();
            ButtonSearch.Enabled = enable;
        }

        /// <summary>
        /// Restores the page size, filter type and search texts from the cookie; nothing is
        /// restored when the cookie or its row count is missing. The filter is found by comparing
        /// the saved value with item values, ignoring case. When nothing matches, the index ends
        /// one past the last item, so the first filter is selected and the texts are left as they
        /// are.
        /// </summary>
        private void SetSearchControlsToLastSavedSearch()
        {
            //Retrieve the cookie and update the controls respectively.
            HttpCookie cookie = Request.Cookies[m_cookieName];
            if (cookie != null && !String.IsNullOrEmpty(cookie.Values[m_numberOfRows]))
            {
                //Set max rows per page
                grdWks.PageSize = ushort.Parse(cookie.Values[m_numberOfRows]);
                // The saved count is applied as the page size even when ComboMaxRows has no item
                // with that text; in that case the combo keeps its old selection.
                if (ComboMaxRows.Items.FindByText(cookie.Values[m_numberOfRows]) != null)
                {
                    ComboMaxRows.ClearSelection();
                    ComboMaxRows.Items.FindByText(cookie.Values[m_numberOfRows]).Selected = true;
                }

                //Set Filter Value for combo filter
                int indexForFilterValue = 0;
                foreach (ListItem item in ComboFilter.Items)
                {
                    if (String.Equals(cookie.Values[m_FilterValue], item.Value, StringComparison.OrdinalIgnoreCase)) break;
                    indexForFilterValue++;
                }
                if (!ComboFilter.SelectedValue.Equals(GetLocalResourceObject("IPRangeFilter").ToString()) && Watermark1.WatermarkText.Equals(GetLocalResourceObject("IPFrom").ToString()))
                {
                    Watermark1.WatermarkText = " ";
                }
                if (indexForFilterValue > ComboFilter.Items.Count - 1)
                {
                    ComboFilter.ClearSelection();
                    ComboFilter.SelectedIndex = 0;
                }
                else
                {
                    ComboFilter.ClearSelection();
                    ComboFilter.SelectedIndex = indexForFilterValue;

                    //Set Multipurpose controls
                    TextBoxMultiPurpose1.Text = cookie.Values[m_Multipurpose1];
                    TextBoxMultiPurpose2.Text = cookie.Values[m_Multipurpose2];
                }
            }
            // Runs in every case, so the second box matches the filter that is now selected.
            SetIPRangeControlVisibility();
        }
    }
}
