namespace Obvilix.Console.Common
{
    using System;
    using SDK;

    /// <summary>
    /// Contract for opening a workstation channel from a workstation id and connection info, in two
    /// variants.
    /// </summary>
    public interface ICommunicationChannelProvider
    {
        IWorkstationChannel CreateChannel(WorkstationId workstation, ConnectionInfo connectionInfo);
        IWorkstationChannel CreateUnsecureChannel(WorkstationId workstation, ConnectionInfo connectionInfo);
    }
}
