using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// What is done when an alert of a model is raised: a set of actions, some with destinations
    /// (the addresses an email goes to).
    /// </summary>
    [Serializable]
    public class AlertBehaviour
    {
        public enum EActionType
        {
            LogToDisk = 1,
            ShowInConsole = 2,
            SendEmail = 3,
            // The alert history manager's name for showing the alert in the console.
            DisplayAsPopup = ShowInConsole
        }

        private Dictionary<EActionType, List<string>> m_actions;

        public AlertBehaviour()
        {
            m_actions = new Dictionary<EActionType, List<string>>();
        }

        public void AddAction(EActionType action)
        {
            if (!m_actions.ContainsKey(action))
                m_actions[action] = new List<string>();
        }

        /// <summary>
        /// Adds the action with one more destination; a destination already held is not added
        /// twice, and an empty one only records the action.
        /// </summary>
        public void AddAction(EActionType action, string destination)
        {
            AddAction(action);
            if (!string.IsNullOrEmpty(destination) && !m_actions[action].Contains(destination))
                m_actions[action].Add(destination);
        }

        public bool ContainsAction(EActionType action)
        {
            return m_actions.ContainsKey(action);
        }

        /// <summary>
        /// True, with the destinations, when the action is held and has at least one.
        /// </summary>
        public bool TryGetDestinations(EActionType action, out IList<string> destinations)
        {
            List<string> list;
            if (m_actions.TryGetValue(action, out list) && list.Count > 0)
            {
                destinations = list.AsReadOnly();
                return true;
            }
            destinations = null;
            return false;
        }
    }
}
