/*
 * Holds a parsed ServerSignature header as an extension of the operation or instance context. Its
 * Attach and Detach methods are empty, so it serves only as a carrier, and IsSigned checks the
 * signature on demand.
 */
namespace Obvilix.CoreWorkstation.MessageInfo
{
    using System.ServiceModel;

    internal class ServerSignatureContext : IExtension<InstanceContext>, IExtension<OperationContext>
    {
        private ServerSignatureMessageHeader SignatureHeader { get; set; }

        public ServerSignatureContext(ServerSignatureMessageHeader signatureHeader)
        {
            SignatureHeader = signatureHeader;
        }

        /// <summary>
        /// Validates the header's MessageData against its Signature with the core public key from
        /// ISecurityService, on every call. The result stays false if the callback never runs.
        /// </summary>
        public bool IsSigned()
        {
            bool validSignature = false;

            CorePlatform.Using<ISecurityService>(
                (ISecurityService service) =>
                    {
                        ObvilixCertificate CorePublicKey = service.CorePublicKey;
                        validSignature = CorePublicKey.ValidateSignature(SignatureHeader.MessageData, SignatureHeader.Signature);
                    });

            return validSignature;
        }

        public void Attach(InstanceContext owner)
        {
        }

        public void Detach(InstanceContext owner)
        {
        }

        public void Attach(OperationContext owner)
        {
        }

        public void Detach(OperationContext owner)
        {
        }
    }
}
