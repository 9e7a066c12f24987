using System;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// What every groups manager event carries: which events happened, as a mask that is matched
    /// against each subscriber's mask.
    /// </summary>
    [Serializable]
    public class GroupEventArgsBase : EventArgs
    {
        public GroupEventArgsBase(EWorkstationGroupsEvents eventMask)
        {
            EventMask = eventMask;
        }

        public EWorkstationGroupsEvents EventMask { get; private set; }
    }
}
