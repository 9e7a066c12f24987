using System.ServiceModel;

namespace Obvilix.WakeupApi.WakeupApiContract
{
    /// <summary>
    /// What the Wake-on-LAN web service calls back on a subscribed client: the result of a
    /// wake-up it asked for, once the task has finished.
    /// </summary>
    public interface IWakeupApiCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnOpenWolResult(bool success, string statusMessage);
    }
}
