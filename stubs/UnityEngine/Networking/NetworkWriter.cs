// Stand-in for Unity's UNET networking (plain, real TCP on loopback): little-endian message writer.
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        private byte[] m_Buffer = new byte[64];
        private int m_Position;

        public NetworkWriter() { }

        public int Position { get { return m_Position; } }

        public byte[] ToArray()
        {
            byte[] result = new byte[m_Position];
            Array.Copy(m_Buffer, result, m_Position);
            return result;
        }

        private Span<byte> Reserve(int count)
        {
            if (m_Position + count > m_Buffer.Length)
            {
                Array.Resize(ref m_Buffer, Math.Max(m_Buffer.Length * 2, m_Position + count));
            }
            Span<byte> span = new Span<byte>(m_Buffer, m_Position, count);
            m_Position += count;
            return span;
        }

        public void Write(byte value) { Reserve(1)[0] = value; }
        public void Write(sbyte value) { Reserve(1)[0] = (byte)value; }
        public void Write(bool value) { Reserve(1)[0] = value ? (byte)1 : (byte)0; }
        public void Write(short value) { BinaryPrimitives.WriteInt16LittleEndian(Reserve(2), value); }
        public void Write(ushort value) { BinaryPrimitives.WriteUInt16LittleEndian(Reserve(2), value); }
        public void Write(int value) { BinaryPrimitives.WriteInt32LittleEndian(Reserve(4), value); }
        public void Write(uint value) { BinaryPrimitives.WriteUInt32LittleEndian(Reserve(4), value); }
        public void Write(long value) { BinaryPrimitives.WriteInt64LittleEndian(Reserve(8), value); }
        public void Write(ulong value) { BinaryPrimitives.WriteUInt64LittleEndian(Reserve(8), value); }
        public void Write(float value) { BinaryPrimitives.WriteSingleLittleEndian(Reserve(4), value); }
        public void Write(double value) { BinaryPrimitives.WriteDoubleLittleEndian(Reserve(8), value); }

        /// <summary>A ushort byte count and the UTF-8 bytes; null is written as "" (as Unity does).</summary>
        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            if (bytes.Length > ushort.MaxValue)
            {
                throw new IndexOutOfRangeException("NetworkWriter: string too long: " + bytes.Length + " bytes");
            }
            Write((ushort)bytes.Length);
            bytes.CopyTo(Reserve(bytes.Length));
        }

        public void Write(Vector2 value) { Write(value.x); Write(value.y); }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }

        public void WritePackedUInt32(uint value) { WritePackedUInt64(value); }

        /// <summary>Seven bits per byte, low bits first, high bit set on every byte but the last.</summary>
        public void WritePackedUInt64(ulong value)
        {
            // Unity's UNET writer packs integers another way, keeping values up to 240 whole in
            // one byte, so this stub's bytes do not match Unity's. Here 300 gives 0xAC, which is
            // its low seven bits (44) plus the flag, and then 0x02.
            while (value >= 0x80)
            {
                Write((byte)(value | 0x80));
                value >>= 7;
            }
            Write((byte)value);
        }
    }
}
