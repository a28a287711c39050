// Stand-in for UnityEngine.ComputeBuffer (Unity engine): a GPU buffer, held here as bytes.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public sealed class ComputeBuffer : IDisposable
    {
        private byte[] _data;

        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
            this.stride = stride;
            _data = new byte[count * stride];
        }

        public int count { get; }

        public int stride { get; }

        public void SetData<T>(T[] data, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : struct
        {
            ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data, managedBufferStartIndex, count));
            // The bytes are only copied into memory here; Unity uploads them to the GPU.
            bytes.CopyTo(new Span<byte>(_data, computeBufferStartIndex * stride, _data.Length - computeBufferStartIndex * stride));
        }

        public void Dispose()
        {
            _data = null;
        }
    }
}
