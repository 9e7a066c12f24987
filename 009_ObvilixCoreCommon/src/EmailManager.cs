/*
 * Builds email messages and sends them, either by starting an external helper program with a
 * command line or over SMTP. EmailManager keeps the SmtpClient handed to ConfigureSmtpServerInfo,
 * which must be called before any SMTP send. On the SMTP path, each address is checked against a
 * regex, the SDK message is turned into a System.Net.Mail MailMessage, and the result goes to the
 * SendEmail extension. SendEmail picks the System.Web.Mail route or the SmtpClient route by port,
 * and picks blocking or background sending by a flag. A reflection-based helper copies an
 * SmtpClient's settings into a new instance.
 */
using System;
using System.Net.Mail;
using System.Text.RegularExpressions;
using Obvilix.Console.SDK;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Collections;
using Obvilix.Console.Common;
using System.Diagnostics;
using System.Threading;

#pragma warning disable 1591

namespace Obvilix.Core.Common
{

    /// <summary>
    /// Holds one configured SmtpClient and a status flag. All SMTP sends from this instance share
    /// that client.
    /// </summary>
    public class EmailManager : IEmailManager
    {
		Tracing m_tracer = new Tracing("CoreCommon","EmailManager");
        private SmtpClient m_smtpClient = null;
        /// <summary>
        /// The local part must start and end with an alphanumeric and may contain '-', '.' and word
        /// characters. The domain must have one or more labels, each starting and ending
        /// alphanumeric and followed by a dot, then a 2–9 letter ending. A host with no dot
        /// therefore fails.
        /// </summary>
        private readonly String EmailAddressFormat = @"^([0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";

        /// <summary>
        /// Keeps the enum's default value until ConfigureSmtpServerInfo runs. Nothing in this class
        /// sets it back.
        /// </summary>
        private EEmailClientStatus m_emailClientStatus;

        /// <summary>
        /// Stores the caller's client reference as given, so later changes the caller makes to that
        /// client apply to sends from here.
        /// </summary>
        public void ConfigureSmtpServerInfo(SmtpClient smtpClient)
        {
            m_smtpClient = smtpClient;
            m_emailClientStatus = EEmailClientStatus.setupAndReadyToGo;
        }

        public EEmailClientStatus GetEmailClientStatus()
        {
            return m_emailClientStatus;
        }

        public EmailMessage CreateEmailMessage()
        {
            return new EmailMessageImpl();
        }

        public EmailRecipient CreateEmailRecipient()
        {
            return new EmailRecipientImpl();
        }

        public EmailAttachment CreateEmailAttachment()
        {
            return new EmailAttachmentImpl();
        }

        /// <summary>
        /// Only UseSmtpServer does any work. Passing false makes SendEmail return without waiting,
        /// and the MailMessage is then left undisposed for the background send. Enum values not
        /// listed in the switch do nothing.
        /// </summary>
        public void SendEmailMessageAsync(EmailMessage message, SendMethod sendMethod)
        {
            switch (sendMethod)
            {
                case SendMethod.UseDefaultMailClient:
                    {
                        throw new System.NotImplementedException("You can send asynchronous emails through SMTP only.");
                    }
                case SendMethod.UseDefaultMailClientSilently:
                    {
                        throw new System.NotImplementedException("You can send asynchronous emails through SMTP only.");
                    }
                case SendMethod.UseSmtpServer:
                    SendEmailThroughSmtp(message, false);
                    break;
            }
        }


        public void SendEmailMessage(EmailMessage message, SendMethod sendMethod)
        {
            switch (sendMethod)
            {
                case SendMethod.UseDefaultMailClient:
                    {
						// Chooses the helper executable in the current execution directory by OS
						// bitness. Process.Start launches it without waiting for it to finish.
						string StartProcess = ConsoleConstants.CurrentExecutionDir() + (ConsoleConstants.Is64BitOS ? "\\EmailReport64.exe" : "\\EmailReport.exe");
						string args = CreateCommandline(message);
                        Process.Start(StartProcess, args);
                        break;
                    }
                case SendMethod.UseDefaultMailClientSilently:
                    {
                        throw new System.NotImplementedException();
                    }
                case SendMethod.UseSmtpServer:
                    SendEmailThroughSmtp(message);
                    break;
            }

        }

        /// <summary>
        /// Either throws or returns true, so callers that test the result always take the true
        /// branch. A null recipient and a bad or empty address get different localized messages.
        /// </summary>
        private bool ValidateRecipient(EmailRecipient recipient)
        {
            if (recipient == null)
            {
                throw new Exception(ConsoleResourceMgr.GetString("tag_em_NullRecipientsFound"));
            }
            Regex re = new Regex(EmailAddressFormat);
            if (String.IsNullOrEmpty(recipient.RecipientAddress) || !re.IsMatch(recipient.RecipientAddress))
            {
                string errMsg = String.Format(ConsoleResourceMgr.GetString("tag_em_InvalidEmailFormat"), recipient.RecipientAddress);
                throw new Exception(errMsg);
            }
            return true;
        }

        /// <summary>
        /// Concatenates flags with no separator between them: /s= subject, /r= recipients, /a=
        /// attachment paths, /b= body. Each flag appears only when it has content. For example,
        /// subject "Hi" and one recipient give "/s=Hi/r=" followed by that recipient's ToString
        /// text.
        /// </summary>
        private string CreateCommandline(EmailMessage message)
        {
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(message.Subject))
            {
                sb.Append("/s=");
                sb.Append(message.Subject);
            }

            if (message.Recipients != null && message.Recipients.Length > 0)
            {
                sb.Append("/r=");
                foreach (EmailRecipient r in message.Recipients)
                {
                    // A failed check throws here, so the helper program is never started with a
                    // partial recipient list.
                    ValidateRecipient(r);
                    sb.Append(r.ToString());
                    sb.Append(";");
                }
                // Drops the trailing ';' after the last item. This runs only after the loop has
                // appended at least one entry, because Length > 0 was checked.
                sb.Remove(sb.Length-1,1);
            }

            if (message.Attachments != null && message.Attachments.Length > 0)
            {
                sb.Append("/a=");
                foreach (EmailAttachment r in message.Attachments)
                {
                    sb.Append(r.FilePath);
                    sb.Append(";");
                }
                sb.Remove(sb.Length-1,1);
            }

            if (!String.IsNullOrEmpty(message.Body))
            {
                sb.Append("/b=");
                sb.Append(message.Body);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Every failure throws, so a caller that gets a return value always gets true. bSendSync
        /// is passed through to SendEmail and also decides whether the message is disposed.
        /// </summary>
        private bool SendEmailThroughSmtp(EmailMessage message, bool bSendSync = true)
        {
            bool bIsSuccess = false;
            MailMessage mailMessage = new MailMessage();
            if (m_smtpClient == null)
            {
                throw new Exception(ConsoleResourceMgr.GetString("tag_em_SMTPServerNotConfigured"));
            }
            if (message == null)
            {
                throw new Exception(ConsoleResourceMgr.GetString("tag_em_NullEmailMessage"));
            }

            // This fallback subject is used both in the sent message and in the trace lines.
            string subject = String.IsNullOrEmpty(message.Subject) ? "Unknown Subject" : message.Subject;
            try
            {

                // The sender address is taken from the credential's user name. The credential must
                // therefore be a NetworkCredential whose user name is a full email address.
                var nwcred = m_smtpClient.Credentials as System.Net.NetworkCredential;

                if (nwcred == null)
                {
                    throw new Exception(ConsoleResourceMgr.GetString("tag_em_InvalidCredentialsForSMTPServer"));
                }
                string fromAddress = nwcred.UserName;

                EmailRecipient fromeEailID = CreateEmailRecipient();
                fromeEailID.RecipientAddress = fromAddress;
                ValidateRecipient(fromeEailID);

                // The display name is the text before '@'. ValidateRecipient above guarantees an
                // '@', so IndexOf cannot return -1 here.
                string displayName = fromAddress.Substring(0, fromAddress.IndexOf('@'));

                mailMessage.From = new MailAddress(fromAddress, displayName);

                if (message.Recipients == null)
                {
                    throw new Exception(ConsoleResourceMgr.GetString("tag_em_InvalidRecipientsFound"));
                }

                // One invalid recipient throws and aborts the whole send, so nothing goes to the
                // addresses that were already valid.
                foreach (EmailRecipient recipient in message.Recipients)
                {
                    if (ValidateRecipient(recipient))
                    {
                        mailMessage.To.Add(new MailAddress(recipient.RecipientAddress, recipient.RecipientName));
                    }
                }

                mailMessage.Subject = subject;
                mailMessage.IsBodyHtml = false;
                mailMessage.BodyEncoding = UTF8Encoding.UTF8;
                mailMessage.Body = message.Body;

                if (message.Attachments != null)
                {
                    foreach (EmailAttachment attachment in message.Attachments)
                    {
                        // Each attachment is opened from its file path. The port-465 route later
                        // reads that path back from the attachment's FileStream.
                        Attachment item = new Attachment(attachment.FilePath);
                        mailMessage.Attachments.Add(item);
                    }
                }

                m_smtpClient.SendEmail(mailMessage, bSendSync);

                m_tracer.Trace(String.Format("Send email successfully with subject '{0}'", subject));
                bIsSuccess = true;
            }
            catch (SmtpException e)
            {
                bIsSuccess = false;
                m_tracer.Warning(String.Format("Failed to send email with subject '{0}'", subject), e);
                // A StartTLS-required failure is replaced by a localized exception. Any other SMTP
                // error is rethrown unchanged after tracing.
                if (e.StatusCode == System.Net.Mail.SmtpStatusCode.MustIssueStartTlsFirst)
                {
                    throw new Exception(ConsoleResourceMgr.GetString("tag_em_MustIssueStartTlsFirst"));
                }
                throw;
            }
            catch (Exception e)
            {
                bIsSuccess = false;
                m_tracer.Warning(String.Format("Failed to send email with subject '{0}'", subject), e);
                throw;
            }
            finally
            {
                // Disposes the message when sending was synchronous or failed. After a successful
                // asynchronous start, the background send still uses the message, so it is not
                // disposed here.
                if (bSendSync || !bIsSuccess)
                {
                    mailMessage.Dispose();
                }
            }
            return bIsSuccess;
        }
    }


    /// <summary>
    /// Extension helpers for SmtpClient: copying its settings, and sending through one of two
    /// routes chosen by port.
    /// </summary>
    public static class SmtpClientExtension
    {
        // deep copy a SmtpClient
        public static SmtpClient CreateClone(this SmtpClient smtpClient)
        {
            SmtpClient copy = new SmtpClient();
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty;

            foreach (var prop in smtpClient.GetType().GetProperties(flags))
            {
                // Read-only properties are skipped because there is no setter to copy into.
                if (!prop.CanWrite)
                    continue;

                var isCollection = false; ;


                //Dictionary copy requires copying the contained values not references
                if (prop.PropertyType.GetInterface(typeof(IDictionary).FullName) != null)
                    isCollection = false;//We don't handle dictionaries

                //Try to set collection by copying its values, not the reference
                else if (prop.PropertyType.GetInterface(typeof(ICollection).FullName) != null && !prop.PropertyType.IsArray)
                    isCollection = true;

                // Only non-array, non-dictionary collections are copied by a serialization round
                // trip. Every other property, including arrays and dictionaries, gets the same
                // reference as the source.
                if (isCollection)
                {

                    var sourceCol = (ICollection)prop.GetValue(smtpClient, null);
                    var copyCol = DeepCopyObject(sourceCol);

                    prop.SetValue(copy, copyCol, null);
                }
                else
                {
                    prop.SetValue(copy, prop.GetValue(smtpClient, null), null);
                }
            }
            return copy;
        }

        /// <summary>
        /// Serializes obj to memory, rewinds the stream, and deserializes it into a separate object
        /// graph. T's runtime type must be serializable, or Serialize throws.
        /// </summary>
        public static T DeepCopyObject<T>(T obj)
        {
            using (var memoryStream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(memoryStream, obj);
                memoryStream.Position = 0;
                return (T)formatter.Deserialize(memoryStream);
            }
        }

        /// <summary>
        /// Bundles the client and the message because a ParameterizedThreadStart accepts a single
        /// object argument.
        /// </summary>
        class MailInfo
        {
            public SmtpClient SmtpClient;
            public MailMessage MailMessage;
        }

        public static void SendEmail(this SmtpClient smtpClient, MailMessage mailMessage, bool sendSync = true)
        {

            // Port 465 goes through SendMailUsingWebMail. Every other port uses SmtpClient's own
            // Send or SendAsync.
            if (smtpClient.Port == 465)
            {
                if (sendSync)
                {
                    smtpClient.SendMailUsingWebMail(mailMessage);
                }
                else
                {
                    ParameterizedThreadStart thProc = new ParameterizedThreadStart(SendMailUsingWebMailThreadProc);
                    // On this route, exceptions stay inside the new thread's procedure and are
                    // only traced. The caller is not told about failures.
                    Thread threadSendMail = new Thread(thProc);

                    MailInfo mailInfo = new MailInfo();
                    mailInfo.SmtpClient = smtpClient;
                    mailInfo.MailMessage = mailMessage;

                    threadSendMail.Start(mailInfo);
                }

            }
            else
            {
                if (sendSync)
                {
                    smtpClient.Send(mailMessage);
                }
                else
                {
                    // SendAsync returns immediately. Completion is reported through SmtpClient's
                    // SendCompleted event, with the subject as the user state.
                    smtpClient.SendAsync(mailMessage, mailMessage.Subject);
                }
            }

        }

        private static void SendMailUsingWebMailThreadProc(object obj)
        {
            // Any argument that is not a MailInfo is ignored without an error.
            MailInfo mailInfo = obj as MailInfo;
            if (mailInfo != null)
            {
                try
                {
                    mailInfo.SmtpClient.SendMailUsingWebMail(mailInfo.MailMessage);
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                }
            }
        }



        // used for SMTP servers on port 465
        private static void SendMailUsingWebMail(this SmtpClient smtpClient, MailMessage mailMessage)
        {
            int cdoSendUsingPort = 2;
            int cdoBasic = 1;
            // Expects a NetworkCredential. SendEmailThroughSmtp has already checked this before
            // reaching here.
            var nwcred = smtpClient.Credentials as System.Net.NetworkCredential;
            System.Web.Mail.MailMessage mailMsg = new System.Web.Mail.MailMessage();

            // config smtp server
            mailMsg.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver", smtpClient.Host);
            mailMsg.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", smtpClient.Port);
            mailMsg.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing", cdoSendUsingPort);
            mailMsg.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", cdoBasic);
            mailMsg.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", nwcred.UserName);
            mailMsg.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", nwcred.Password);
            mailMsg.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", smtpClient.EnableSsl);

            // config email content
            mailMsg.From = mailMessage.From.Address;

            StringBuilder strTo = new StringBuilder();
            // Adds ';' after every entry except the last. Three recipients give "a;b;c".
            for (int i = 0; i < mailMessage.To.Count; i++)
            {
                strTo.Append(mailMessage.To[i]);
                if (i != mailMessage.To.Count - 1)
                {
                    strTo.Append(";");
                }
            }
            mailMsg.To = strTo.ToString();
            mailMsg.Subject = mailMessage.Subject;
            mailMsg.BodyFormat = mailMessage.IsBodyHtml ? System.Web.Mail.MailFormat.Html : System.Web.Mail.MailFormat.Text;
            mailMsg.Body = mailMessage.Body;


            if (mailMessage.Attachments != null)
            {
                foreach (System.Net.Mail.Attachment item in mailMessage.Attachments)
                {
                    // The cast requires every attachment to be backed by a FileStream, which holds
                    // when attachments are built from file paths as in SendEmailThroughSmtp.
                    mailMsg.Attachments.Add(new System.Web.Mail.MailAttachment(((FileStream)item.ContentStream).Name));
                }
            }

            // SmtpServer is static, so this value is shared by every caller in the process.
            System.Web.Mail.SmtpMail.SmtpServer = smtpClient.Host;
            System.Web.Mail.SmtpMail.Send(mailMsg);
        }
    }


    /// <summary>
    /// Adds only DateReceiver, which throws when read.
    /// </summary>
    internal class EmailMessageImpl : EmailMessage
    {

        public override DateTime DateReceiver
        {
            get
            {
                throw new NotImplementedException();
            }
        }
    }

    public class EmailRecipientImpl : EmailRecipient
    {
        /// <summary>
        /// Produces "address,name,class". CreateCommandline places this text in the /r= list,
        /// separated by ';'.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(RecipientAddress);
            sb.Append(",");
            sb.Append(RecipientName);
            sb.Append(",");
            sb.Append(ERecipientClass.GetHashCode().ToString());
            return sb.ToString();
        }
    }

    public class EmailAttachmentImpl : EmailAttachment
    {

    }
}
