using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    [ServiceContract(Name="Security", Namespace="http://www.vendor.example")]
    public interface ISecurityService : IObvilixWorkstationService
    {
        /// <summary>
        /// The core's public certificate, exposed as a readable property.
        /// </summary>
        [ObvilixProperty]
        ObvilixCertificate CorePublicKey
        {
            [OperationContract]
            get;
        }
    
        /// <summary>
        /// Returns the session key stored in the security service for a given session
        /// </summary>
        /// <param name="session">The <see cref="SecuritySessionId"/> to retrieve the key for</param>
        /// <returns>The <see cref="ObvilixSymmetricKey"/> for the session</returns>
        [OperationContract]
        ObvilixSymmetricKey GetSessionKey(SecuritySessionId session);

        /// <summary>
        /// Determines if a session is expired or not
        /// </summary>
        /// <param name="session">The <see cref="SecuritySessionId"/> information to test for expiry</param>
        /// <returns><c>True</c> if the session is expired, <c>false</c> otherwise</returns>
        [OperationContract]
        bool IsExpired(SecuritySessionId session);

        /// <summary>
        /// Adds a new symmetric key session
        /// </summary>
        /// <param name="sessionInfo">The <see cref="SecuritySessionInfo"/> for the session being added</param>
        /// <returns>The <see cref="SecuritySessionId"/> for the supplied <paramref name="sessionInfo"/></returns>
        [OperationContract]
        SecuritySessionId CreateSession(SecuritySessionInfo sessionInfo);

        /// <summary>
        /// Destroys an existing session
        /// </summary>
        /// <param name="session">The <see cref="SecuritySessionId"/> of the session to destroy.  This value 
        /// must be guaranteed non-null.</param>
        [OperationContract]
        void DestroySession(SecuritySessionId session);

        /// <summary>
        /// Takes a file path string; whether the file exists is not checked by this contract.
        /// </summary>
        [OperationContract]
        void SetCertificateLocation(string filepath);
    }
}
