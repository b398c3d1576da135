// Stand-in for Unity's UNET networking (plain, real TCP on loopback): little-endian message reader.
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>Reads what NetworkWriter wrote; reading past the end throws IndexOutOfRangeException.</summary>
    public class NetworkReader
    {
        private readonly byte[] m_Buffer;
        private int m_Position;

        public NetworkReader(byte[] buffer)
        {
            m_Buffer = buffer ?? Array.Empty<byte>();
        }

        public uint Position { get { return (uint)m_Position; } }
        public int Length { get { return m_Buffer.Length; } }

        private ReadOnlySpan<byte> Take(int count)
        {
            if (count < 0 || count > m_Buffer.Length - m_Position)
            {
                throw new IndexOutOfRangeException("NetworkReader: reading " + count + " bytes at " + m_Position + " of " + m_Buffer.Length);
            }
            ReadOnlySpan<byte> span = new ReadOnlySpan<byte>(m_Buffer, m_Position, count);
            m_Position += count;
            return span;
        }

        public byte ReadByte() { return Take(1)[0]; }
        public bool ReadBoolean() { return Take(1)[0] != 0; }
        public short ReadInt16() { return BinaryPrimitives.ReadInt16LittleEndian(Take(2)); }
        public ushort ReadUInt16() { return BinaryPrimitives.ReadUInt16LittleEndian(Take(2)); }
        public int ReadInt32() { return BinaryPrimitives.ReadInt32LittleEndian(Take(4)); }
        public float ReadSingle() { return BinaryPrimitives.ReadSingleLittleEndian(Take(4)); }

        public string ReadString()
        {
            int count = ReadUInt16();
            return Encoding.UTF8.GetString(Take(count));
        }

        public byte[] ReadBytes(int count) { return Take(count).ToArray(); }

        public Vector2 ReadVector2()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            return new Vector2(x, y);
        }

        public Vector3 ReadVector3()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            float z = ReadSingle();
            return new Vector3(x, y, z);
        }

        public uint ReadPackedUInt32()
        {
            ulong value = ReadPackedUInt64();
            if (value > uint.MaxValue)
            {
                throw new IndexOutOfRangeException("NetworkReader: packed value " + value + " does not fit a UInt32");
            }
            return (uint)value;
        }

        public ulong ReadPackedUInt64()
        {
            ulong value = 0;
            // Reads the seven-bit, low-bits-first form that NetworkWriter writes, which differs
            // from Unity's UNET reader, whose packed format uses a prefix byte (a first byte up to
            // 240 is the whole value). Here 0xAC 0x02 gives 44 | 2 << 7 = 300.
            for (int shift = 0; shift < 64; shift += 7)
            {
                byte b = ReadByte();
                value |= (ulong)(b & 0x7F) << shift;
                if (b < 0x80)
                {
                    return value;
                }
            }
            throw new IndexOutOfRangeException("NetworkReader: packed value longer than 10 bytes");
        }
    }
}
