// Stand-in for Unity's UNET networking (plain, real TCP on loopback): the client.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Connect is asynchronous: the socket connects on a background thread, and the next
    /// UpdateClients (called by the engine's frame loop) sets isConnected and dispatches
    /// MsgType.Connect. A failed attempt or the server going away dispatches MsgType.Disconnect.
    /// connection is made by Connect and kept, disconnected, after Disconnect until the next Connect.
    /// </summary>
    public class NetworkClient
    {
        private static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();

        private readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        private readonly ConcurrentQueue<Received> m_Queue = new ConcurrentQueue<Received>();
        private NetworkConnection m_Connection;
        private bool m_Connected;

        public NetworkClient()
        {
            lock (s_Clients)
            {
                s_Clients.Add(this);
            }
        }

        public NetworkConnection connection { get { return m_Connection; } }

        public bool isConnected { get { return m_Connected; } }

        public bool Configure(ConnectionConfig config, int maxConnections)
        {
            return true;
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            m_Handlers[msgType] = handler;
        }

        public void UnregisterHandler(short msgType)
        {
            m_Handlers.Remove(msgType);
        }

        /// <summary>Drops any current connection and starts connecting; returns at once.</summary>
        public void Connect(string serverIp, int serverPort)
        {
            Disconnect();
            string host = serverIp == "localhost" ? "127.0.0.1" : serverIp;
            NetworkConnection conn = new NetworkConnection(1, host);
            m_Connection = conn;
            ConcurrentQueue<Received> queue = m_Queue;
            Thread thread = new Thread(() =>
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    socket.NoDelay = true;
                    socket.Connect(host, serverPort);
                }
                catch (Exception)
                {
                    socket.Dispose();
                    queue.Enqueue(new Received(conn, MsgType.Disconnect, null));
                    return;
                }
                if (conn.Attach(socket, false))
                {
                    queue.Enqueue(new Received(conn, MsgType.Connect, null));
                    conn.StartReading(queue);
                }
            });
            thread.IsBackground = true;
            thread.Name = "UNET stand-in connect " + host + ":" + serverPort;
            thread.Start();
        }

        /// <summary>False when not connected.</summary>
        public bool Send(short msgType, MessageBase msg)
        {
            if (!m_Connected || m_Connection == null)
            {
                return false;
            }
            return m_Connection.Send(msgType, msg);
        }

        /// <summary>Closes the connection (the server sees it); no Disconnect handler runs here.</summary>
        public void Disconnect()
        {
            m_Connected = false;
            if (m_Connection != null)
            {
                m_Connection.Close();
            }
        }

        /// <summary>Disconnects and stops being pumped by UpdateClients.</summary>
        public void Shutdown()
        {
            Disconnect();
            lock (s_Clients)
            {
                s_Clients.Remove(this);
            }
        }

        private void Update()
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
                if (conn != m_Connection || conn.closedHere)
                {
                    continue; // from an attempt dropped by Connect or Disconnect
                }
                if (received.body == null)
                {
                    if (received.msgType == MsgType.Connect)
                    {
                        conn.MarkUp();
                        m_Connected = true;
                    }
                    else
                    {
                        conn.MarkLost();
                        m_Connected = false;
                    }
                }
                NetworkMessage.Dispatch(m_Handlers, received);
            }
        }

        /// <summary>The engine's frame loop calls this once per frame: dispatches for every live client.</summary>
        internal static void UpdateClients()
        {
            foreach (NetworkClient client in Snapshot())
            {
                client.Update();
            }
        }

        /// <summary>Shuts down every live client (the engine's reset between tests).</summary>
        internal static void ShutdownAll()
        {
            foreach (NetworkClient client in Snapshot())
            {
                client.Shutdown();
            }
        }

        private static NetworkClient[] Snapshot()
        {
            lock (s_Clients)
            {
                return s_Clients.ToArray();
            }
        }
    }
}
