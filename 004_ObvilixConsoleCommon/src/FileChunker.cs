/*
 * Reads a file front to back in chunks of ChunkSizeBytes, tracking how many bytes are consumed
 * against the length taken when it was opened. A caller opens the chunker, calls GetNextFileChunk
 * while BytesLeftToRead is above zero, and then disposes it; the finalizer disposes it if the
 * caller does not.
 */
using System;
using System.IO;

namespace Obvilix.Console.Common
{
    public class FileChunker : IDisposable
    {
        const long BYTES_PER_KB = 1024;

        public long ChunkSizeBytes = 512 * BYTES_PER_KB; /*512KB*/

        private BinaryReader m_reader;

        private long m_readSoFarBytes;
        private long m_fileSizeBytes;

        private byte[] m_bytes;

        public FileChunker(string filePath)
        {
            // FileShare.Read lets other readers open the file, but writers are refused while the
            // chunker holds it.
            var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            m_reader = new BinaryReader(fs);
            m_readSoFarBytes = 0;
            m_fileSizeBytes = fs.Length;
        }

        ~FileChunker()
        {
            Dispose();
        }

        #region IDisposable Members
        public void Dispose()
        {
            if (m_reader != null)
            {
                m_reader.Dispose();
                m_reader = null;
            }

            // After an explicit Dispose the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }
        #endregion

        public long BytesLeftToRead
        {
            get { return m_fileSizeBytes - m_readSoFarBytes; }
        }

        public byte[] GetNextFileChunk()
        {
            long readSize = Math.Min(BytesLeftToRead, ChunkSizeBytes);

            // A short last chunk gets a new array of exactly the remaining size, and full chunks
            // reuse one buffer, so a caller must use each full chunk before asking for the next.
            // For a 1,300 KB file the calls return 512 KB, 512 KB in the same array, then a fresh
            // 276 KB array.
            if (readSize < ChunkSizeBytes)
                m_bytes = new byte[BytesLeftToRead];
            else if (m_bytes == null)
                m_bytes = new byte[readSize];

            // Once nothing is left, the call returns an empty array and the position stays put.
            if (readSize > 0)
            {
                //NOTE: 
                //if BytesLeftToRead < size then we would like to return exactly BytesLeftToRead 
                //this a safety/sanity check in case the file changes while reading
                var actuallyRead = m_reader.Read(m_bytes, 0, (int)readSize);
                m_readSoFarBytes += actuallyRead;
            }

            return m_bytes;
        }
    }
}
