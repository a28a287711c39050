// Unmanaged arrays for the world's grids; free them with Marshal.FreeHGlobal.
using System.Runtime.InteropServices;

namespace Utilities
{
    public static unsafe class MarshalUtil
    {
        public static T* Alloc<T>(int count) where T : unmanaged
        {
            // checked throws OverflowException when sizeof(T) * count overflows int, and the
            // returned block keeps whatever bytes were there before.
            return (T*)Marshal.AllocHGlobal(checked(sizeof(T) * count));
        }

        public static T* AllocAndClear<T>(int count) where T : unmanaged
        {
            T* data = Alloc<T>(count);
            // This product cannot overflow, because Alloc has already thrown for any count whose
            // byte size does.
            NativeMemory.Clear(data, (nuint)(sizeof(T) * count));
            return data;
        }

        public static T* AllocAndFill<T>(int count, T value) where T : unmanaged
        {
            T* data = Alloc<T>(count);
            // Each element is written one by one because the block starts uninitialized.
            for (int i = 0; i < count; i++)
            {
                data[i] = value;
            }
            return data;
        }
    }
}
