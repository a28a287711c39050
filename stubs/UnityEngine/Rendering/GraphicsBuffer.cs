// Stand-in for UnityEngine.GraphicsBuffer (Unity engine): a GPU buffer, held here as bytes.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public sealed class GraphicsBuffer : IDisposable
    {
        [Flags]
        public enum Target
        {
            Index = 2
        }

        private byte[] _data;

        public GraphicsBuffer(Target target, int count, int stride)
        {
            this.target = target;
            this.count = count;
            this.stride = stride;
            _data = new byte[count * stride];
        }

        public Target target { get; }

        public int count { get; }

        public int stride { get; }

        public void SetData<T>(T[] data) where T : struct
        {
            ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data));
            // Bytes beyond the buffer's size are dropped here, while Unity raises an error
            // instead.
            bytes.Slice(0, Math.Min(bytes.Length, _data.Length)).CopyTo(_data);
        }

        public void Dispose()
        {
            _data = null;
        }
    }
}
