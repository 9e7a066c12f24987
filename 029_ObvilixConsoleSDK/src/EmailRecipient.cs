using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// One address of a mail, made through IEmailManager.CreateEmailRecipient.
    /// </summary>
    public abstract class EmailRecipient
    {
        public string RecipientAddress { get; set; }
        public string RecipientName { get; set; }
        public ERecipientType ERecipientClass { get; set; }
    }
}
