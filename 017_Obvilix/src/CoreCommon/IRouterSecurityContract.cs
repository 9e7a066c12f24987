/*
 * The RouterSecurity contract: create a session key from session info and get an id back, fetch
 * the symmetric key for an id, and check an id's validity.
 */
using System.ServiceModel;
using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon
{
    [ServiceContract(Namespace="http://www.obvilix.com", Name="RouterSecurity")]
    public interface IRouterSecurityContract
    {
        [OperationContract]
        SecuritySessionId GenerateSessionKey(SecuritySessionInfo sessionInfo);

        [OperationContract]
        ObvilixSymmetricKey RetrieveSessionKey(SecuritySessionId session);

        [OperationContract]
        bool IsValid(SecuritySessionId session);
    }
}
