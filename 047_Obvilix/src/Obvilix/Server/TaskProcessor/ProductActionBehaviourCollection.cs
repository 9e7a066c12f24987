using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// The behaviour (active time, timeout, parallel workstations, ...) of every action the
    /// loadins offer, with the action's info. Behaviours set by the user are kept in the task
    /// processor's action behaviour file; actions without one get their default behaviour.
    /// </summary>
    public class ProductActionBehaviourCollection
    {
        private static readonly Tracing Tracer = new Tracing("CoreServer", "ProductActionBehaviours");

        public ProductActionBehaviourCollection()
        {
            ActionBehaviour = new Dictionary<ActionId, ActionBehaviour>();
            ActionInfo = new Dictionary<ActionId, ActionInfo>();
        }

        public ProductActionBehaviourCollection(WcfActionBehaviourCollection collection)
        {
            ActionBehaviour = new Dictionary<ActionId, ActionBehaviour>(collection.ActionBehaviours);
            ActionInfo = new Dictionary<ActionId, ActionInfo>(collection.Actions);
        }

        public Dictionary<ActionId, ActionBehaviour> ActionBehaviour { get; private set; }

        public Dictionary<ActionId, ActionInfo> ActionInfo { get; private set; }

        /// <summary>
        /// The behaviour of the action.
        /// </summary>
        public ActionBehaviour this[ActionId action]
        {
            get { return ActionBehaviour[action]; }
        }

        public WcfActionBehaviourCollection ToWcfCollection()
        {
            return new WcfActionBehaviourCollection(ActionInfo, ActionBehaviour);
        }

        /// <summary>
        /// Reads the stored behaviours, then adds every action of the loadins; an action with no
        /// stored behaviour gets a copy of its default one.
        /// </summary>
        public void FromFile(IEnumerable<Loadin> loadins)
        {
            string file = ServerConfig.Instance.TaskProcessor.ConfigActionBehaviourFile;
            try
            {
                if (File.Exists(file))
                {
                    using (FileStream stream = File.OpenRead(file))
                    {
                        var stored = (Dictionary<ActionId, ActionBehaviour>)new BinaryFormatter().Deserialize(stream);
                        foreach (KeyValuePair<ActionId, ActionBehaviour> entry in stored)
                        {
                            ActionBehaviour[entry.Key] = entry.Value;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Error("Failed to read the action behaviours from " + file, e);
            }

            SynchronizeActionsAddedDuringLoadinsInitialization(loadins);
        }

        /// <summary>
        /// Stores the behaviours in the task processor's action behaviour file.
        /// </summary>
        public void ToFile()
        {
            string file = ServerConfig.Instance.TaskProcessor.ConfigActionBehaviourFile;
            try
            {
                using (FileStream stream = File.Create(file))
                {
                    new BinaryFormatter().Serialize(stream, ActionBehaviour);
                }
            }
            catch (Exception e)
            {
                Tracer.Error("Failed to save the action behaviours to " + file, e);
            }
        }

        /// <summary>
        /// Adds the actions the loadins offer that are not known yet, with their default
        /// behaviour; loadins may add actions while they initialize.
        /// </summary>
        public void SynchronizeActionsAddedDuringLoadinsInitialization(IEnumerable<Loadin> loadins)
        {
            foreach (Loadin loadin in loadins)
            {
                foreach (ActionInfo action in loadin.GetAllActionInfo())
                {
                    ActionInfo[action.ActionId] = action;
                    if (!ActionBehaviour.ContainsKey(action.ActionId) && action.DefaultBehaviour != null)
                    {
                        ActionBehaviour[action.ActionId] = new ActionBehaviour(action.DefaultBehaviour);
                    }
                }
            }
        }

        /// <summary>
        /// The wake-up action runs on as many workstations at once as the server allows.
        /// </summary>
        public void UpdateWolParallelWorkstations(int parallelWorkstations)
        {
            ActionBehaviour behaviour;
            if (ActionBehaviour.TryGetValue(CoreLoadinConstants.wakeupActionId, out behaviour))
            {
                behaviour.RecommendedParallelWorkstations = parallelWorkstations;
            }
        }
    }
}
