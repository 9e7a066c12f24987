/*
 * Records one loadin file's metadata as a WCF data contract; the values are taken once from a
 * FileInfo at construction and are read-only afterwards.
 */
using System;
using System.Runtime.Serialization;

namespace Obvilix.Common.Services
{
	[DataContract(Namespace = "Obvilix.Services.Data", Name = "LoadinFileInfo")]
    public class LoadinFileInfo
    {
		[DataMember]
		public LoadinDescription Loadin { get; private set; }
		/// <summary>
		/// Absolute path: you can combine this with <see cref="FileName"/> to find the full path of the file.
		/// </summary>
		[DataMember]
        public String Path { get; private set; }
		[DataMember]
        public String FileName { get; private set; }
		[DataMember]
        public long Length { get; private set; }
		[DataMember]
        public DateTime LastWriteTime { get; private set; }
		[DataMember]
        public DateTime LastAccessed { get; private set; }
		[DataMember]
        public DateTime CreationTime { get; private set; }
		[DataMember]
		public bool IsActionHandler { get; private set; }
        [DataMember]
        public bool IsKeyFile { get; private set; }

        /// <summary>
        /// Plain concatenation, so Path must end with a directory separator: Path C:\L\ and
        /// FileName a.dll give C:\L\a.dll.
        /// </summary>
        public String FullName
        {
            get { return this.Path + this.FileName; }
        }

        public LoadinFileInfo(LoadinDescription loadin, bool isKeyFile, bool actionHandlerFile, String path, System.IO.FileInfo file)
		{
            this.IsKeyFile = isKeyFile;
			this.Loadin = loadin;
			this.IsActionHandler = actionHandlerFile;
			this.Path = path;
			this.FileName = file.Name;
			// FileInfo.Length throws FileNotFoundException when the file does not exist, so the
			// file must be present.
			this.Length = file.Length;
			// FileInfo times are local; marking them Unspecified makes DataContractSerializer
			// write them without an offset, so the receiver sees the same clock reading instead of
			// one shifted to its own time zone.
			this.LastWriteTime = DateTime.SpecifyKind(file.LastWriteTime, DateTimeKind.Unspecified);
			this.LastAccessed = DateTime.SpecifyKind(file.LastAccessTime, DateTimeKind.Unspecified);
			this.CreationTime = DateTime.SpecifyKind(file.CreationTime, DateTimeKind.Unspecified);
		}
    }
}
