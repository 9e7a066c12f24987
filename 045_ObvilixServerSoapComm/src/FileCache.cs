/*
 * Shares one Base64 chunk cache per file name among readers, with a reference count that drops the
 * entry and disposes its FC once the last reader is disposed. GetFileChunker looks up or creates
 * the entry under the dictionary lock and hands out a CachedChunker, which walks the file chunk by
 * chunk from position zero. Chunks are kept as weak references, and a bounded list of strong
 * references keeps the most recent ones alive.
 */
using Obvilix.Server.Common;
using System;
using System.Collections.Generic;
using System.Threading;
namespace Obvilix.Server.SoapComm
{
	public class FileCache
	{
		/// <summary>
		/// Per-file entry; the dictionary it lives in is also the lock that guards adding and
		/// removing entries.
		/// </summary>
		public class Base64ChunkCache
		{
			public FC Chunker { get; private set; }
			private int _RefCount;
			private string _FileName;
			/// <summary>
			/// Strong references keep recent chunk strings from being collected; CacheChunk only
			/// runs inside the _Chunks lock, so this list is guarded by that lock too.
			/// </summary>
			private List<string> _HardReferences;
			private Dictionary<long, WeakReference> _Chunks;
			private Dictionary<string, FileCache.Base64ChunkCache> _Owner;
			public Base64ChunkCache(Dictionary<string, FileCache.Base64ChunkCache> owner, string file)
			{
				this._Owner = owner;
				this._FileName = file;
				this._HardReferences = new List<string>();
				this._Chunks = new Dictionary<long, WeakReference>();
				this.Chunker = new FC(file);
				this._RefCount = 0;
			}
			public string GetChunk(long position)
			{
				string result;
				lock (this._Chunks)
				{
					WeakReference weakReference;
					// A hit counts only if the weak target is still alive; a collected chunk is
					// read again from the file.
					if (this._Chunks.TryGetValue(position, out weakReference))
					{
						string chunk = weakReference.Target as string;
						if (chunk != null)
						{
							result = chunk;
							return result;
						}
					}
					result = this.CacheChunk(position);
				}
				return result;
			}
			public void AddRef()
			{
				Interlocked.Increment(ref this._RefCount);
			}
			/// <summary>
			/// The count is decremented under the owner lock, so exactly one release sees zero
			/// and no new reader can obtain the entry meanwhile.
			/// </summary>
			public void Release()
			{
				lock (this._Owner)
				{
					if (Interlocked.Decrement(ref this._RefCount) != 0)
					{
						return;
					}
					this._Owner.Remove(this._FileName);
				}
				// Disposal happens outside the owner lock, after the entry is already unreachable
				// from GetFileChunker.
				this.Chunker.Dispose();
			}
			private string CacheChunk(long position)
			{
				// With cache size 100 and overdraft 20 the limit is 120; a call that finds 121
				// entries removes the oldest 20, leaving 101 before the new chunk is added.
				int hardLimit = ServerConfig.Instance.SoapComm.FileChunkCacheSize + ServerConfig.Instance.SoapComm.FileChunkCacheOverdraft;
				if (this._HardReferences.Count > hardLimit)
				{
					this._HardReferences.RemoveRange(0, ServerConfig.Instance.SoapComm.FileChunkCacheOverdraft);
				}
				byte[] bytes = this.Chunker.GetChunk(position);
				string chunk = Convert.ToBase64String(bytes);
				this._Chunks[position] = new WeakReference(chunk);
				this._HardReferences.Add(chunk);
				return chunk;
			}
		}
		public class CachedChunker : IDisposable
		{
			private FileCache.Base64ChunkCache _Chunker;
			private long _Position;
			public bool Finished
			{
				get
				{
					// The position grows in whole ChunkSize steps, so it may pass Size on the
					// final chunk; >= covers that.
					return this._Position >= this._Chunker.Chunker.Size;
				}
			}
			public CachedChunker(FileCache.Base64ChunkCache chunker)
			{
				// The count is raised while GetFileChunker still holds the owner lock, so Release
				// cannot remove this entry between lookup and AddRef.
				chunker.AddRef();
				this._Chunker = chunker;
				this._Position = 0L;
			}
			public void Dispose()
			{
				this._Chunker.Release();
			}
			public string NextChunk()
			{
				string chunk = this._Chunker.GetChunk(this._Position);
				this._Position += this._Chunker.Chunker.ChunkSize;
				return chunk;
			}
		}
		private Dictionary<string, FileCache.Base64ChunkCache> _Chunkers;
		public FileCache()
		{
			this._Chunkers = new Dictionary<string, FileCache.Base64ChunkCache>();
		}
		public FileCache.CachedChunker GetFileChunker(string filename)
		{
			FileCache.Base64ChunkCache base64ChunkCache;
			lock (this._Chunkers)
			{
				if (!this._Chunkers.TryGetValue(filename, out base64ChunkCache))
				{
					base64ChunkCache = new FileCache.Base64ChunkCache(this._Chunkers, filename);
					this._Chunkers[filename] = base64ChunkCache;
				}
				// The reader is built inside the lock for the same reason, and each caller must
				// dispose it to balance the count.
				return new FileCache.CachedChunker(base64ChunkCache);
			}
		}
	}
}
