using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A file attached to a mail, made through IEmailManager.CreateEmailAttachment.
    /// </summary>
    public abstract class EmailAttachment
    {
        public string FilePath { get; set; }
    }
}
