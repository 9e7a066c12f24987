/*
 * Holds a user name, password and certificate name for a client. The internal constructor starts
 * all three as empty strings, and SetCredentials replaces all three together, storing the values
 * exactly as given, null included.
 */
using System.ServiceModel.Security;
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure
{
    public class WcfClientCredentials
    {

        private string m_UserName;
        private string m_Password;
        private string m_certificateName;

        public string UserName { get { return m_UserName; } }
        public string Password { get { return m_Password; } }
        public string CertificateName { get { return m_certificateName; } }

        internal WcfClientCredentials()
        {
            m_UserName = "";
            m_Password = "";
            m_certificateName = "";
        }

        public void SetCredentials(string userName, string password, string certificateName)
        {
            m_UserName = userName;
            m_Password = password;
            m_certificateName = certificateName;
        }
    }
}
