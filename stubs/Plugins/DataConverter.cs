// Replacement for Mono's DataConverter (namespace Mono): the little-endian conversions between
// numbers and bytes that FBXCache uses, done with BinaryPrimitives.
using System;
using System.Buffers.Binary;

namespace Mono {
    public class DataConverter {
        /// <summary>
        /// Mono's DataConverter also has BigEndian, Native and Pack; this stub has only
        /// LittleEndian.
        /// </summary>
        public static DataConverter LittleEndian { get; } = new DataConverter();

        DataConverter() { }

        public byte[] GetBytes(long value) {
            var bytes = new byte[8];
            BinaryPrimitives.WriteInt64LittleEndian(bytes, value);
            return bytes;
        }

        public void PutBytes(byte[] dest, int destIdx, long value) { BinaryPrimitives.WriteInt64LittleEndian(dest.AsSpan(destIdx), value); }
        public void PutBytes(byte[] dest, int destIdx, int value) { BinaryPrimitives.WriteInt32LittleEndian(dest.AsSpan(destIdx), value); }
        public void PutBytes(byte[] dest, int destIdx, float value) { BinaryPrimitives.WriteSingleLittleEndian(dest.AsSpan(destIdx), value); }

        public long GetInt64(byte[] data, int index) { return BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(index)); }
        public int GetInt32(byte[] data, int index) { return BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(index)); }
        public float GetFloat(byte[] data, int index) { return BinaryPrimitives.ReadSingleLittleEndian(data.AsSpan(index)); }
    }
}
