using System;
using System.IO;
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure {
    /// <summary>
    /// A call whose result is a stream read from the channel: the channel stays open until the
    /// caller closes the stream.
    /// </summary>
    public class RemoteCallStream<I> : RemoteCall<I, Stream> {
        public RemoteCallStream( IRemoteCallState<I> state, Func<I, Stream> func )
            : base(state, func) {
        }

        protected override Stream Complete( Stream result, I channel, ref bool closeChannel ) {
            if (result == null)
                return null;
            closeChannel = false;
            return new ChannelStream(result, () => State.CloseChannel(channel as ICommunicationObject));
        }

        /// <summary>
        /// Reads through to the channel's stream and closes the channel when closed.
        /// </summary>
        private class ChannelStream : Stream {
            private readonly Stream m_Inner;
            private Action m_OnClose;

            public ChannelStream( Stream inner, Action onClose ) {
                m_Inner = inner;
                m_OnClose = onClose;
            }

            public override bool CanRead { get { return m_Inner.CanRead; } }
            public override bool CanSeek { get { return m_Inner.CanSeek; } }
            public override bool CanWrite { get { return m_Inner.CanWrite; } }
            public override long Length { get { return m_Inner.Length; } }
            public override long Position {
                get { return m_Inner.Position; }
                set { m_Inner.Position = value; }
            }
            public override void Flush() { m_Inner.Flush(); }
            public override int Read( byte[] buffer, int offset, int count ) { return m_Inner.Read(buffer, offset, count); }
            public override long Seek( long offset, SeekOrigin origin ) { return m_Inner.Seek(offset, origin); }
            public override void SetLength( long value ) { m_Inner.SetLength(value); }
            public override void Write( byte[] buffer, int offset, int count ) { m_Inner.Write(buffer, offset, count); }

            protected override void Dispose( bool disposing ) {
                if (disposing) {
                    m_Inner.Dispose();
                    if (m_OnClose != null) {
                        m_OnClose();
                        m_OnClose = null;
                    }
                }
                base.Dispose(disposing);
            }
        }
    }
}
