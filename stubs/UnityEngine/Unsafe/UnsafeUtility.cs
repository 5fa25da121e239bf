// Stand-in for Unity.Collections.LowLevel.Unsafe.UnsafeUtility: raw memory copies through
// pointers, done for real.
using System;

namespace Unity.Collections.LowLevel.Unsafe {
    public static unsafe class UnsafeUtility {
        public static void MemCpy(void* destination, void* source, long size) {
            if (size <= 0) { return; }
            Buffer.MemoryCopy(source, destination, size, size);
        }

        // Writes the size bytes at source count times, one after another, from destination on.
        public static void MemCpyReplicate(void* destination, void* source, int size, int count) {
            byte* dst = (byte*)destination;
            for (int i = 0; i < count; i++, dst += size) {
                Buffer.MemoryCopy(source, dst, size, size);
            }
        }
    }
}
