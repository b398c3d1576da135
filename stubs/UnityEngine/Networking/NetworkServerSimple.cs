// Stand-in for Unity's UNET networking (plain, real TCP on loopback): the listening server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Listens on all IPv4 addresses. Connections are accepted and read on background threads;
    /// Update dispatches MsgType.Connect, received messages and MsgType.Disconnect on the caller's
    /// thread. connections is indexed by connectionId (from 1), so slot 0 and the slots of
    /// connections that have gone are null.
    /// </summary>
    public class NetworkServerSimple
    {
        private static readonly List<NetworkServerSimple> s_Listening = new List<NetworkServerSimple>();

        private readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        private readonly List<NetworkConnection> m_Connections = new List<NetworkConnection>();
        private readonly ReadOnlyCollection<NetworkConnection> m_ReadOnlyConnections;
        private readonly ConcurrentQueue<Received> m_Queue = new ConcurrentQueue<Received>();
        private TcpListener m_Listener;
        private int m_LastConnectionId;

        public NetworkServerSimple()
        {
            m_ReadOnlyConnections = new ReadOnlyCollection<NetworkConnection>(m_Connections);
        }

        public ReadOnlyCollection<NetworkConnection> connections { get { return m_ReadOnlyConnections; } }

        /// <summary>The port listened on (the one chosen by the system after Listen(0)).</summary>
        public int listenPort { get; private set; }

        public bool Configure(ConnectionConfig config, int maxConnections)
        {
            // In this stub both arguments are ignored and true is always returned, so
            // maxConnections caps nothing and the channel settings have no effect; Unity keeps
            // them as the host topology that Listen then opens with.
            return true;
        }

        /// <summary>False when the port is taken.</summary>
        public bool Listen(int serverListenPort)
        {
            if (m_Listener != null)
            {
                return serverListenPort == listenPort;
            }
            TcpListener listener = new TcpListener(IPAddress.Any, serverListenPort);
            try
            {
                listener.Start();
            }
            catch (SocketException)
            {
                return false;
            }
            m_Listener = listener;
            listenPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            lock (s_Listening)
            {
                s_Listening.Add(this);
            }
            Thread thread = new Thread(() => AcceptLoop(listener));
            thread.IsBackground = true;
            thread.Name = "UNET stand-in listener :" + listenPort;
            thread.Start();
            return true;
        }

        private void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                try
                {
                    socket.NoDelay = true;
                    string address = ((IPEndPoint)socket.RemoteEndPoint).Address.MapToIPv4().ToString();
                    NetworkConnection conn = new NetworkConnection(Interlocked.Increment(ref m_LastConnectionId), address);
                    conn.Attach(socket, true);
                    m_Queue.Enqueue(new Received(conn, MsgType.Connect, null));
                    conn.StartReading(m_Queue);
                }
                catch (Exception)
                {
                    socket.Dispose();
                }
            }
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            m_Handlers[msgType] = handler;
        }

        public void UnregisterHandler(short msgType)
        {
            m_Handlers.Remove(msgType);
        }

        public void ClearHandlers()
        {
            m_Handlers.Clear();
        }

        /// <summary>Dispatches what arrived since the last call, on the caller's thread.</summary>
        public void Update()
        {
            int count = m_Queue.Count;
            for (int i = 0; i < count; i++)
            {
                Received received;
                if (!m_Queue.TryDequeue(out received))
                {
                    break;
                }
                NetworkConnection conn = received.conn;
                if (received.body == null && received.msgType == MsgType.Connect)
                {
                    if (m_Listener == null)
                    {
                        conn.Close();
                        continue;
                    }
                    while (m_Connections.Count <= conn.connectionId)
                    {
                        m_Connections.Add(null);
                    }
                    m_Connections[conn.connectionId] = conn;
                }
                else
                {
                    if (conn.connectionId >= m_Connections.Count || m_Connections[conn.connectionId] != conn)
                    {
                        continue; // not (or no longer) one of this server's connections
                    }
                    if (received.body == null)
                    {
                        m_Connections[conn.connectionId] = null;
                        if (!conn.closedHere)
                        {
                            conn.MarkLost();
                        }
                    }
                }
                NetworkMessage.Dispatch(m_Handlers, received);
            }
        }

        /// <summary>Closes every connection (the peers see it); no Disconnect handler runs here.</summary>
        public void DisconnectAllConnections()
        {
            for (int i = 0; i < m_Connections.Count; i++)
            {
                if (m_Connections[i] != null)
                {
                    m_Connections[i].Close();
                    m_Connections[i] = null;
                }
            }
        }

        /// <summary>Stops listening and closes every connection. Listen may be called again.</summary>
        public void Stop()
        {
            lock (s_Listening)
            {
                s_Listening.Remove(this);
            }
            if (m_Listener != null)
            {
                m_Listener.Stop();
                m_Listener = null;
            }
            DisconnectAllConnections();
            m_Connections.Clear();
            m_Queue.Clear();
        }

        /// <summary>Stops every listening server (the engine's reset between tests).</summary>
        internal static void StopAll()
        {
            NetworkServerSimple[] servers;
            lock (s_Listening)
            {
                servers = s_Listening.ToArray();
            }
            foreach (NetworkServerSimple server in servers)
            {
                server.Stop();
            }
        }
    }
}
