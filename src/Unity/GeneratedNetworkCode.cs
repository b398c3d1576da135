/*
 * Serializes ulong arrays for UNET messages as a ushort count followed by each value in packed
 * form. A null array is written as count zero and read back as an empty array, not null.
 */
namespace Unity
{
	using UnityEngine;
	using UnityEngine.Networking;
	using System.Runtime.InteropServices;

	#pragma warning disable 0219
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class GeneratedNetworkCode
	{
		public static void _WriteArrayUInt64_None(NetworkWriter writer, ulong[] value) {
			if (value == null) {
				writer.Write((ushort)0);
				return;
			}
			// The count must fit in a ushort, at most 65535 entries, for the array to read back
			// whole.
			ushort length = (ushort)value.Length;
			writer.Write(length);
			ushort index = 0;
			while (index < value.Length) {
				writer.WritePackedUInt64(value[(int)index]);
				index += 1;
			}
		}
		
		public static ulong[] _ReadArrayUInt64_None(NetworkReader reader) {
			int length = (int)reader.ReadUInt16();
			if (length == 0) {
				return new ulong[]{};
			}
			ulong[] result = new ulong[length];
			int index = 0;
			while (index < length) {
				result[index] = reader.ReadPackedUInt64();
				index++;
			}
			return result;
		}
		
	}
}
