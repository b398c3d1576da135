// Stand-in for Unity's UNET networking (plain, real TCP on loopback): configuration and error codes.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>Channels are recorded only: every message travels in order over one TCP stream.</summary>
    public class ConnectionConfig
    {
        private readonly List<QosType> m_Channels = new List<QosType>();

        public byte AddChannel(QosType value)
        {
            m_Channels.Add(value);
            return (byte)(m_Channels.Count - 1);
        }
    }

    public enum QosType
    {
        ReliableSequenced
    }

    public enum NetworkError
    {
        Ok, Timeout
    }
}
