using System.Runtime.Serialization;

namespace Obvilix.Common.ServiceInfrastructure {
    /// <summary>
    /// A membership user as IMembershipManager.GetUserInfo returns it to the console.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Services.Security")]
    public class UserInfo {
        public UserInfo(string userName, string email, string passwordQuestion, bool isApproved, bool isLockedOut) {
            UserName = userName;
            Email = email;
            PasswordQuestion = passwordQuestion;
            IsApproved = isApproved;
            IsLockedOut = isLockedOut;
        }

        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public string PasswordQuestion { get; set; }
        [DataMember]
        public bool IsApproved { get; set; }
        [DataMember]
        public bool IsLockedOut { get; set; }
    }
}
