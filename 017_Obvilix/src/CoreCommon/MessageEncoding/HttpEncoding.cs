/*
 * Wraps an inner WCF message encoder so that buffered messages are TripleDES-encrypted on write
 * and decrypted on read, using a symmetric key fetched from the factory on every call.
 * SecureEncoderFactory stores the key-getter delegate and builds one SecureEncoder around the
 * inner factory's encoder, and the encoder reaches the delegate back through its factory
 * reference. With no key yet, both directions throw InvalidOperationException, and the
 * stream-based overloads throw NotImplementedException. Content type, media type and message
 * version are passed through from the inner encoder.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;

using Obvilix.Console.Common;
using Obvilix.Core.Extensions;
using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon.MessageEncoding
{
	internal class SecureEncoder : MessageEncoder
	{
		public SecureEncoder(SecureEncoderFactory factory, MessageEncoder encoder)
		{
			if (encoder == null)
			{
				throw new ArgumentNullException("messageEncoder", "A valid message encoder must be passed to the SecureEncoderFactory");
			}
			if (factory == null)
			{
				throw new ArgumentNullException("factory", "A valid message encoder must be passed to the SecureEncoderFactory");
			}
			m_Factory = factory;
			m_InnerEncoder = encoder;
			Tracer = new Tracing("CoreWorkstation", "Encoder");
		}

		private Tracing Tracer
		{
			get; set;
		}

		#region MessageEncoder Members

		/// <summary>
		/// Ciphertext is labelled with the inner encoder's content type, so the transport sees the
		/// same type as for a plain message.
		/// </summary>
		public override String ContentType
		{
			get { return m_InnerEncoder.ContentType; }
		}

		public override String MediaType
		{
			get { return ContentType; }
		}

		public override MessageVersion MessageVersion
		{
			get
			{
				return m_InnerEncoder.MessageVersion;
			}
		}

		public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
		{
			// The key is looked up per message, so a key negotiated or replaced later is picked up
			// without rebuilding the encoder.
			var key = m_Factory.GetSymmetricKey();
			if(key == null)
			{
				Tracer.Trace("Aborting communication because there is not session key negotiated yet");
				throw new InvalidOperationException();
			}
			var result = Read(key.ToTripleDES(), buffer, bufferManager);
			return result;
		}

		public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
		{
			var key = m_Factory.GetSymmetricKey();
			if(key == null)
			{
				Tracer.Trace("Aborting communication because there is not session key negotiated yet");
				throw new InvalidOperationException();
			}
			var result = Write(key.ToTripleDES(), message, maxMessageSize, bufferManager, messageOffset);
			return result;
		}

		public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
		{
			throw new NotImplementedException("Encoder does not support streaming");
		}

		public override void WriteMessage(Message message, Stream stream)
		{
			throw new NotImplementedException("Encoder does not support streaming");
		}

		/// <summary>
		/// Encrypts the whole plaintext segment in memory, then copies the ciphertext into a pooled
		/// buffer at messageOffset so the leading bytes stay reserved for the transport. For
		/// example, offset 4 and 37 ciphertext bytes take a buffer of at least 41 bytes, and the
		/// segment starts at 4 with count 37. The plaintext array goes back to the pool, so callers
		/// must not use it afterwards.
		/// </summary>
		private ArraySegment<byte> EncryptBuffer(ICryptoTransform encryptor, ArraySegment<byte> buffer, BufferManager bufferManager, Int32 messageOffset)
		{
			var encryptionStream = new MemoryStream();
			// Disposing the CryptoStream flushes the final padded block; reading encryptionStream
			// before that would miss it.
			using (var encryptionWriter = new CryptoStream(encryptionStream, encryptor, CryptoStreamMode.Write))
			{
				encryptionWriter.Write(buffer.Array, buffer.Offset, buffer.Count);
			}
			byte[] encrypted = encryptionStream.ToArray();
			Int32 totalLength = messageOffset + encrypted.Length;
			byte[] totalBytes = bufferManager.TakeBuffer(totalLength);
			Array.Copy(encrypted, 0, totalBytes, messageOffset, encrypted.Length);
			bufferManager.ReturnBuffer(buffer.Array);
			var result = new ArraySegment<byte>(totalBytes, messageOffset, encrypted.Length);
			return result;
		}

		private ArraySegment<byte> DecryptBuffer(ICryptoTransform decryptor, ArraySegment<byte> buffer, BufferManager bufferManager)
		{
			// Decrypts the ciphertext segment into a new pooled buffer that keeps the same leading
			// offset bytes, then returns the incoming array to the pool.
			var encryptionStream = new MemoryStream(buffer.Array, buffer.Offset, buffer.Count);
			var decryptionStream = new MemoryStream();
			// A scratch buffer the size of the ciphertext is enough, because removing block
			// padding leaves the plaintext no longer than the ciphertext.
			byte[] decryptedBytes = bufferManager.TakeBuffer(buffer.Count);
			using (CryptoStream decryptor_reader = new CryptoStream(encryptionStream, decryptor, CryptoStreamMode.Read))
			{
				int count = decryptor_reader.Read(decryptedBytes, 0, buffer.Count);
				decryptionStream.Write(decryptedBytes, 0, count);
			}
			bufferManager.ReturnBuffer(decryptedBytes);
			var decryptedData = decryptionStream.ToArray();
			// Bytes ahead of the offset are copied unchanged, so the returned segment has the same
			// offset as the input.
			var totalBytes = bufferManager.TakeBuffer(decryptedData.Length + buffer.Offset);
			Array.Copy(buffer.Array, 0, totalBytes, 0, buffer.Offset);
			Array.Copy(decryptedData, 0, totalBytes, buffer.Offset, decryptedData.Length);
			var result = new ArraySegment<byte>(totalBytes, buffer.Offset, decryptedData.Length);
			bufferManager.ReturnBuffer(buffer.Array);
			return result;
		}

		private Message Read(SymmetricAlgorithm algorithm, ArraySegment<Byte> buffer, BufferManager bufferManager)
		{
			try
			{
				Tracer.Trace("Reading secured message");
				var decryptor = algorithm.CreateDecryptor();
				var inputBytes = DecryptBuffer(decryptor, buffer, bufferManager);
				Message result = m_InnerEncoder.ReadMessage(inputBytes, bufferManager);
				// Setting Encoder on the message properties ties the decoded message to this
				// wrapper rather than to the inner encoder.
				result.Properties.Encoder = this;
				return result;
			}
			catch (CryptographicException)
			{
				// Cryptographic failures, such as a wrong key, are rethrown without tracing; any
				// other exception is traced first and then rethrown.
				throw;
			}
			catch (Exception e)
			{
				Tracer.Trace("Unhandled exception during read", e);
				throw;
			}
		}

		private ArraySegment<Byte> Write(SymmetricAlgorithm algorithm, Message message, Int32 maxMessageSize, BufferManager bufferManager, Int32 messageOffset)
		{
			try
			{
				Tracer.Trace("Writing secured message");
				// The inner encoder first writes plaintext at messageOffset; EncryptBuffer then
				// lays the ciphertext out at the same offset.
				var plainText = m_InnerEncoder.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
				var encryptor = algorithm.CreateEncryptor();
				var result = EncryptBuffer(encryptor, plainText, bufferManager, messageOffset);
				return result;
			}
			catch (Exception e)
			{
				Tracer.Warning("Unhandled exception during write", e);
				throw;
			}
		}

		#endregion MessageEncoder Members

		private readonly MessageEncoder m_InnerEncoder;
		private readonly SecureEncoderFactory m_Factory;
	}

	internal class SecureEncoderFactory : MessageEncoderFactory
	{
		public SecureEncoderFactory(Func<ObvilixSymmetricKey> getSymmetricKey, MessageEncoderFactory messageEncoderFactory)
		{
			if (messageEncoderFactory == null)
			{
				throw new ArgumentNullException("messageEncoderFactory", "A valid message encoder factory must be passed to the SecureEncoderFactory");
			}
			GetSymmetricKey = getSymmetricKey;
			// The encoder is created once, and this factory is passed to it so that it can read
			// GetSymmetricKey on each message.
			m_Encoder = new SecureEncoder(this, messageEncoderFactory.Encoder);
		}

		#region MessageEncoderFactory Members

		public override MessageEncoder Encoder
		{
			get { return m_Encoder; }
		}

		public override MessageVersion MessageVersion
		{
			get { return m_Encoder.MessageVersion; }
		}

		#endregion MessageEncoderFactory Members

		/// <summary>
		/// This is settable after construction; the encoder reads whatever delegate is current each
		/// time it handles a message.
		/// </summary>
		internal Func<ObvilixSymmetricKey> GetSymmetricKey
		{
			get; set;
		}

		private readonly MessageEncoder m_Encoder;
	}
}
