// Stand-in for Unity's UNET networking (plain, real TCP on loopback): messages, handlers, message ids.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>Base of every network message. All the game's messages override both methods.</summary>
    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader) { }
        public virtual void Serialize(NetworkWriter writer) { }
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    /// <summary>A received message, handed to the handler registered for its msgType.</summary>
    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }

        // Calls the handler registered for the received message, if any, on the caller's thread.
        // A handler's exception is logged (as Unity logs it) and does not stop the dispatching.
        internal static void Dispatch(Dictionary<short, NetworkMessageDelegate> handlers, Received received)
        {
            NetworkMessageDelegate handler;
            if (!handlers.TryGetValue(received.msgType, out handler) || handler == null)
            {
                return;
            }
            NetworkMessage msg = new NetworkMessage();
            msg.msgType = received.msgType;
            msg.conn = received.conn;
            msg.reader = new NetworkReader(received.body ?? Array.Empty<byte>());
            try
            {
                handler(msg);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public class MsgType
    {
        public const short Connect = 32;
        public const short Disconnect = 33;
    }
}
