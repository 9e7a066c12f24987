/*
 * Holds one serializable record per file, with a trust flag, signature, path, publisher and
 * product details, file version, and an added date and comment.
 */
using System;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable]
    public class ECLItem
    {
        public bool Trusted { get; set; }
        public string Signature { get; set; }
        public string PathName { get; set; }
        public DateTime DateAdded { get; set; }
        public string Comment { get; set; }
        public string Type { get; set; }
        public string Publisher { get; set; }
        public string SerialNumber { get; set; }
        public string ProductName { get; set; }
        public string FileName { get; set; }
        public string FileVersion { get; set; }

        /// <summary>
        /// Instances start empty and are filled through the public setters.
        /// </summary>
        public ECLItem() { }
    }
}
