// Stand-in for Unity's UNET networking (plain, real TCP on loopback): one connection (one socket).
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    /// <summary>
    /// One TCP connection. Each frame on the wire: body length (int32), msgType (int16), body; all
    /// little-endian. A background thread reads frames into the owner's queue; the owner
    /// (NetworkServerSimple.Update, NetworkClient.UpdateClients) dispatches them on its own thread.
    /// </summary>
    public class NetworkConnection : IDisposable
    {
        private const int HeaderSize = 6;
        private const int MaxBodySize = 16 * 1024 * 1024;

        private readonly object m_Lock = new object();
        private NetworkStream m_Stream;
        private volatile bool m_Up;
        private bool m_ClosedHere;

        internal NetworkConnection(int connectionId, string address)
        {
            this.connectionId = connectionId;
            this.address = address;
            lastError = NetworkError.Ok;
        }

        public int connectionId { get; private set; }

        /// <summary>The peer's IP, e.g. "127.0.0.1".</summary>
        public string address { get; private set; }

        public bool isConnected { get { return m_Up; } }

        /// <summary>Ok while healthy; Timeout once the peer is gone or a send failed.</summary>
        public NetworkError lastError { get; internal set; }

        /// <summary>True once this side closed the connection (Disconnect, Dispose, Stop...).</summary>
        internal bool closedHere { get { lock (m_Lock) { return m_ClosedHere; } } }

        /// <summary>Takes the connected socket; false (socket closed) if this side closed meanwhile.</summary>
        internal bool Attach(Socket socket, bool up)
        {
            lock (m_Lock)
            {
                if (m_ClosedHere)
                {
                    socket.Dispose();
                    return false;
                }
                m_Stream = new NetworkStream(socket, true);
                m_Up = up;
                return true;
            }
        }

        internal void MarkUp()
        {
            lock (m_Lock)
            {
                m_Up = m_Stream != null && !m_ClosedHere;
            }
        }

        /// <summary>The peer is gone: not connected any more, lastError Timeout, socket closed.</summary>
        internal void MarkLost()
        {
            lock (m_Lock)
            {
                m_Up = false;
                lastError = NetworkError.Timeout;
                CloseStream();
            }
        }

        /// <summary>Closed from this side: the peer sees the connection end.</summary>
        internal void Close()
        {
            lock (m_Lock)
            {
                m_ClosedHere = true;
                m_Up = false;
                CloseStream();
            }
        }

        private void CloseStream()
        {
            if (m_Stream == null)
            {
                return;
            }
            try
            {
                m_Stream.Socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            m_Stream.Dispose();
        }

        internal void StartReading(ConcurrentQueue<Received> queue)
        {
            NetworkStream stream;
            lock (m_Lock)
            {
                stream = m_Stream;
            }
            Thread thread = new Thread(() => ReadLoop(stream, queue));
            thread.IsBackground = true;
            thread.Name = "UNET stand-in reader " + address + "#" + connectionId;
            thread.Start();
        }

        private void ReadLoop(NetworkStream stream, ConcurrentQueue<Received> queue)
        {
            byte[] header = new byte[HeaderSize];
            try
            {
                while (true)
                {
                    stream.ReadExactly(header, 0, HeaderSize);
                    int length = BinaryPrimitives.ReadInt32LittleEndian(header);
                    short msgType = BinaryPrimitives.ReadInt16LittleEndian(new ReadOnlySpan<byte>(header, 4, 2));
                    if (length < 0 || length > MaxBodySize)
                    {
                        break;
                    }
                    byte[] body = new byte[length];
                    stream.ReadExactly(body, 0, length);
                    queue.Enqueue(new Received(this, msgType, body));
                }
            }
            catch (Exception)
            {
                // end of stream, reset, or closed by this side
            }
            queue.Enqueue(new Received(this, MsgType.Disconnect, null));
        }

        /// <summary>False when not connected or when the socket fails (then the peer counts as gone).</summary>
        public virtual bool Send(short msgType, MessageBase msg)
        {
            if (!m_Up)
            {
                return false;
            }
            NetworkWriter writer = new NetworkWriter();
            msg.Serialize(writer);
            byte[] body = writer.ToArray();
            byte[] frame = new byte[HeaderSize + body.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, body.Length);
            BinaryPrimitives.WriteInt16LittleEndian(new Span<byte>(frame, 4, 2), msgType);
            body.CopyTo(frame, HeaderSize);
            try
            {
                lock (m_Lock)
                {
                    if (!m_Up)
                    {
                        return false;
                    }
                    m_Stream.Write(frame, 0, frame.Length);
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                MarkLost();
                return false;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>A frame read from a connection (body null for the Connect / Disconnect events).</summary>
    internal struct Received
    {
        public readonly NetworkConnection conn;
        public readonly short msgType;
        public readonly byte[] body;

        public Received(NetworkConnection conn, short msgType, byte[] body)
        {
            this.conn = conn;
            this.msgType = msgType;
            this.body = body;
        }
    }
}
