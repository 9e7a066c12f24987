namespace Obvilix.Console.Common
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// A StringWriter whose Encoding reports a chosen encoding, for example what an XmlWriter
    /// writes in its declaration.
    /// </summary>
    public class StringWriterWithEncoding : StringWriter
    {
        private Encoding encoding;

        public StringWriterWithEncoding(Encoding encoding)
        {
            this.encoding = encoding;
        }

        public override Encoding Encoding
        {
            get { return encoding; }
        }
    }
}
