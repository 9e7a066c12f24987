/*
 * An untyped contract whose single operation matches any action and reply action, so it takes a
 * raw request Message and returns a raw reply.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using Obvilix.Core;

namespace Obvilix.CoreCommon
{
    #region V2 compatibility Version

    [ServiceContract(Namespace="http://www.obvilix.com", Name="WorkstationRouter")]
    public interface IWorkstationRouterService
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message ProcessMessage(Message requestMessage);
    }

    #endregion
}
