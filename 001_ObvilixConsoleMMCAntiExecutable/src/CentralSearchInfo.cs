/*
 * Plain data classes that nest as publisher, then products, then files, then versions with a hash.
 * Each constructor creates an empty list, so a new object's lists are never null unless a setter
 * replaces them.
 */
namespace Obvilix.Console.MMC.AntiExecutable
{
    using System;
    using System.Collections.Generic;

    public class CentralPublisherInfo
    {
        public string PublisherName { get; set; }
        public string SerialNumber { get; set; }
        public List<FileProductInfo> lstProductInfo { get; set; }

        public CentralPublisherInfo()
        {
            lstProductInfo = new List<FileProductInfo>();
        }
    }

    public class FileProductInfo
    {
        public string ProductName { get; set; }
        public List<AddedFile> lstFiles { get; set; }

        public FileProductInfo()
        {
            lstFiles = new List<AddedFile>();
        }
    }

    public class AddedFile
    {
        public string FileName { get; set; }
        public List<FileVersion> lstVersion { get; set; }
        public AddedFile()
        {
            lstVersion = new List<FileVersion>();
        }
    }

    public class FileVersion
    {
        public string Version { get; set; }
        public string Hash { get; set; }
    }
}
