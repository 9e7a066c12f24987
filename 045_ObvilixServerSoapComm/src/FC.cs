/*
 * Serves a file to callers as a sequence of fixed-size byte chunks read at caller-chosen offsets.
 * The constructor opens the file for shared reading and takes the chunk size from server
 * configuration, and GetChunk then seeks and reads one chunk per call. Dispose releases the reader
 * and is also run by the finalizer.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Obvilix.Console.Common;
using Obvilix.Server.Common;

namespace Obvilix.Server.SoapComm
{
    public class FC : IDisposable
    {
        private readonly Int64 m_ChunkSize;
        private readonly long m_fileSize;
        private BinaryReader m_reader;
        /// <summary>
        /// Buffer kept across GetChunk calls, so full-size chunks reuse one array.
        /// </summary>
        private byte[] m_bytes = null;

        public FC(string filePath)
        {
            FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            m_reader = new BinaryReader(stream);
            m_fileSize = stream.Length;
            m_ChunkSize = ServerConfig.Instance.SoapComm.FileChunkSize;
        }

        ~FC()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (m_reader != null)
            {
                m_reader.Dispose();
                m_reader = null;
            }
            GC.SuppressFinalize(this);
        }

        public Int64 ChunkSize
        {
            get
            {
                return m_ChunkSize;
            }
        }

        public Int64 Size
        {
            get
            {
                return m_fileSize;
            }
        }

        public byte[] GetChunk(Int64 position)
        {
            // Reads the chunk size or whatever remains. With size 10 and chunk size 4, position 8
            // gives 2 bytes, and position 10 gives 0, so null is returned.
            Int64 bytes = m_fileSize - position < m_ChunkSize ? m_fileSize - position : m_ChunkSize;
            if (bytes <= 0) return null;

            // A short final chunk gets an exactly sized array, so its length equals the bytes
            // read.
            if (bytes < m_ChunkSize)
            {
                m_bytes = new byte[bytes];
            }
            else if (m_bytes == null || m_bytes.Length < bytes)
            {
                m_bytes = new byte[bytes];
            }
            Tracing trace = new Tracing("CoreServer", "SecureSoapCommProvider");
            trace.Trace(string.Format("***### In FileCache.GetChunk, FileSize: {0}, Position: {1}, ChunkSize: {2} and ByteToRead: {3}.", m_fileSize, position, ChunkSize, bytes));
            bool boolSuccess = false;
            do
            {
                try
                {
                    m_reader.BaseStream.Seek(position, SeekOrigin.Begin);
                    m_reader.Read(m_bytes, 0, (int)bytes);
                    boolSuccess = true;
                }
                catch(Exception e)
                {
                    trace.Trace("**### Got exception in FileCache.GetChunk, bytesToRead: " + bytes, e);
                    // Each failure retries with one byte fewer, and the exception is rethrown once
                    // the count reaches zero.
                    bytes--;
                    boolSuccess = false;
                    if (bytes == 0)
                        throw;
                }
            } while (boolSuccess == false && bytes > 0);
            // Full-size chunks return the same array each call, so callers must copy it before
            // asking for the next chunk.
            return m_bytes;
        }
    }
}
