using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Globalization;

using Microsoft.ManagementConsole;

using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.SDK
{
    public abstract class Loadin
    {
        private ServerLoadinConfiguration m_serverConfiguration;
        private ConsoleLoadinConfiguration m_consoleConfiguration;

        private CultureInfo m_localeToUse;
        private bool m_bAllowUI;

        private ICoreConsole m_ownerConsole = null;
        private ICoreServer m_ownerServer = null;
        private ICoreConsoleMultiServer m_multiServerOwnerConsole = null;

        public abstract void Shutdown(int maxWaitMs);
        public abstract ProductInfo ProductInfo { get; }   //name and version of the (plugin) product
        public abstract IList<StatusItemInfo> StatusInfo { get; }   //columns specific to the (plugin) product
        public abstract IList<Privilege> ProductPrivileges { get; }
        public abstract IList<PrivilegeGroup> DefaultPrivilegeGroups { get; }
        public abstract ICollection<ActionInfo> Actions { get; }
        protected abstract IList<CorePropertyPage> PropertyPages { get; }
        public abstract IEnumerable<IconInfo> ActionIcons { get; } // all icons used for console actions and scope pane display
        public abstract IEnumerable<IconInfo> ProductIcons { get; }  // all other icons associated with the product, e.g. reports, etc.
        public abstract HelpContexts HelpContexts { get; }  //for all product content (incl. tasks and actions)
        public abstract string HelpFilepath { get; }

        public abstract string GetStatusItemDisplayString(StatusItemInfo columnInfo, WorkstationStatus workstationStatus);
        public abstract string GetEventDescription(int eventId);  //convert EventID to string

        public abstract void GenerateReport(ActionId reportType, List<WorkstationInfo> selectedWorkstations);
        public abstract void HandleReportAction(ActionId actionId, ReportInfo reportInfo);

        [Obsolete("Please use HandleProductAction(ActionId, IConsoleScopeNode) instead")]
        public abstract void HandleProductAction(ActionId actionId);                        //product-level action chosen by user (product node)

        public abstract void HandleWorkstationAction(ActionInfo actionInfo, TaskWorkstations selectedWorkstations, ETaskTense tense);  //handle execution of workstation action

        protected CultureInfo LocaleToUse
        {
            get
            {
                return m_localeToUse;
            }
        }

        protected bool AllowUI
        {
            get
            {
                return m_bAllowUI;
            }
        }

        protected ICoreConsole OwnerConsole
        {
            get
            {
                return m_ownerConsole;
            }
        }

        protected ICoreConsoleMultiServer MultiServerOwnerConsole
        {
            get
            {
                return m_multiServerOwnerConsole;
            }
        }

        protected ICoreServer OwnerServer
        {
            get
            {
                return m_ownerServer;
            }
        }

        public Loadin(CultureInfo localeToUse, bool allowUI)
        {
            m_localeToUse = localeToUse;
            m_bAllowUI = allowUI;
        }

        public virtual void Initialize(ICoreConsole ownerConsole)
        {
            m_ownerConsole = ownerConsole;
        }

        public virtual void Initialize(ICoreServer ownerServer)
        {
            m_ownerServer = ownerServer;
        }

        public virtual void Initialize(ICoreConsoleMultiServer multiServerOwnerConsole)
        {
            m_multiServerOwnerConsole = multiServerOwnerConsole;
            // A multi-server console is also a console, so OwnerConsole is set too and code that
            // uses only OwnerConsole keeps working.
            m_ownerConsole = multiServerOwnerConsole;
        }

        //Initialized by CoreServer components prior to calling Loadin.Initialize()
        public virtual ServerLoadinConfiguration ServerConfiguration
        {
            get
            {
                return m_serverConfiguration;
            }
            set
            {
                // The first value is stored as given; after that, values are copied into the
                // existing object, so references already handed out stay current.
                if(null == m_serverConfiguration)
                {
                    m_serverConfiguration = value;
                }
                else
                {
                    //Modify the original; unless Loadin dev overrides this setter to do something different
                    m_serverConfiguration.InternalCopyFrom(value);
                }
            }
        }

        //Initialized by CoreConsole prior to calling Loadin.Initialize()
        public virtual ConsoleLoadinConfiguration ConsoleConfiguration
        {
            get
            {
                return m_consoleConfiguration;
            }
            set
            {
                // Same rule as the server configuration: the first assignment stores the value and
                // later ones copy into it.
                if (null == m_consoleConfiguration)
                {
                    m_consoleConfiguration = value;
                }
                else
                {
                    //Modify the original; unless Loadin dev overrides this setter to do something different
                    m_consoleConfiguration.InternalCopyFrom(value);
                }
            }
        }

        public IList<CoreConsolePropertyPage> ConsolePropertyPages
        {
            get
            {
                List<CoreConsolePropertyPage> collection = new List<CoreConsolePropertyPage>();
                // Pages of neither derived type are left out. PropertyPages is read on every call,
                // so a fresh list is built each time.
                foreach (CorePropertyPage page in PropertyPages)
                {
                    if (page is CoreConsolePropertyPage)
                    {
                        collection.Add((CoreConsolePropertyPage)page);
                    }
                }
                return collection;
            }
        }

        public IList<CoreServerPropertyPage> ServerPropertyPages
        {
            get
            {
                List<CoreServerPropertyPage> collection = new List<CoreServerPropertyPage>();
                foreach (CorePropertyPage page in PropertyPages)
                {
                    if (page is CoreServerPropertyPage)
                    {
                        collection.Add((CoreServerPropertyPage)page);
                    }
                }
                return collection;
            }
        }
        public virtual IList<AlertModel> AlertModels
        {
            get
            {
                // A new empty list is returned on each call; a loadin overrides this to offer
                // alert models.
                List<AlertModel> alertModelDescriptions = new List<AlertModel>();
                return alertModelDescriptions;
            }
        }

        /// <summary>
        /// The first action with a matching id wins; null means no match.
        /// </summary>
        public virtual ActionInfo GetActionInfo(ActionId actionId)
        {
            // This goes through GetAllActionInfo rather than Actions, so an override that adds
            // actions is searched too.
            foreach (ActionInfo action in GetAllActionInfo())
            {
                if (action.ActionId == actionId)
                {
                    return action;
                }
            }

            return null;   //not found
        }

        public virtual ICollection<ActionInfo> GetAllActionInfo()
        {
            // default is to return all actions, but product can override if the # of actions depends
            // on anything else, e.g. number of cells...
            return Actions;
        }

        public virtual IList<ActionInfo> GetScopeNodeActions(ConsoleNode nodeType, IList<ActionId> requestedActions)
        {
            // default implementation overriden by loadins which support context menu actions on scope nodes
            return null;
        }

        /// <summary>
        /// Without an override, the group is ignored and the call goes to the overload without a
        /// group.
        /// </summary>
        public virtual IList<ActionInfo> GetScopeNodeActions(ConsoleNode nodeType, IList<ActionId> requestedActions, Obvilix.Console.SDK.Groups.GroupId group)
        {
            // default implementation overriden by loadins which support context menu actions on scope nodes
            return GetScopeNodeActions(nodeType, requestedActions);
        }

        public virtual IList<ActionInfo> GetSelectedWorkstationActions(StatusDataResult workstationStatus, Boolean containsManaged, Boolean containsUnmanaged)
        {
            return null;
        }

        public virtual void OnTaskFired(TaskId task, Trigger scheduleTrigger)
        {
            // Default implementation - meant to be overriden by loadins which care when tasks fire
        }

        public virtual string GetAlertModelShortNameDisplayString(AlertModelId alertModelId)
        {
            return null;
        }

        public virtual string GetAlertModelDescriptionDisplayString(AlertModelId alertModelId)
        {
            return null;
        }

        public virtual bool ConfigureAlertDetection(Dictionary<AlertModelId, bool> alertModelsToEnableDisable)
        {
            // The default reports success without changing any alert model.
            return true;
        }

        /// <summary>
        /// Throws if action is null, since its ActionId is read before anything else.
        /// </summary>
        public virtual void HandleProductAction(ActionInfo action, IConsoleScopeNode scopeNode)
        {
            // Default implementation simply calls previous overload - loadins to override when they need the associated node
            HandleProductAction(action.ActionId);
        }

        public virtual Capability[] Capabilities
        {
            get { return null; }
        }
    }
}
