using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A mail made through IEmailManager.CreateEmailMessage and sent by it.
    /// </summary>
    public abstract class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public EmailRecipient[] Recipients { get; set; }
        public EmailAttachment[] Attachments { get; set; }
        public abstract DateTime DateReceiver { get; }
    }
}
