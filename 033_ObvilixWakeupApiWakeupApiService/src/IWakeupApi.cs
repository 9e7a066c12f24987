using System.ServiceModel;

namespace Obvilix.WakeupApi.WakeupApiContract
{
    /// <summary>
    /// The Wake-on-LAN web service's contract (WakeupApiService.svc): workstation lookups by
    /// name, address, subnet and group, and wake-ups. A caller that subscribes is told through
    /// IWakeupApiCallback when each wake-up it asked for has finished.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IWakeupApiCallback))]
    public interface IWakeupApi
    {
        [OperationContract]
        string[] GetWorkstations(string wksName);

        [OperationContract]
        string[] GetAllWorkstations();

        [OperationContract]
        string GetWorkstationByIP(string ip);

        [OperationContract]
        string[] GetWorkstationsBySubnet(string ip, byte subMin, byte subMax);

        [OperationContract]
        string[] GetWorkstationsInGroup(string groupName);

        [OperationContract]
        string[] GetWorkstationGroups();

        [OperationContract]
        void WakeUpWorkstations(string[] wksNames);

        [OperationContract]
        void WakeUpWorkstationsFromGroup(string wksGroupName);

        [OperationContract]
        void Subscribe(WakeupApiClientId clientId);

        [OperationContract]
        void Unsubscribe(WakeupApiClientId clientId);
    }
}
