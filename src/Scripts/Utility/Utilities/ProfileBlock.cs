// Times a block of code: `using var p = new ProfileBlock("Name");` logs how long the block took when it ends.
using System;
using System.Diagnostics;

namespace Utilities
{
    public readonly struct ProfileBlock : IDisposable
    {
        private readonly string _name;
        private readonly long _start;

        public ProfileBlock(string name)
        {
            _name = name;
            _start = Stopwatch.GetTimestamp();
        }

        public void Dispose()
        {
            TimeSpan elapsed = Stopwatch.GetElapsedTime(_start);
            UnityEngine.Debug.Log($"{_name} took {elapsed.TotalMilliseconds:F1} ms");
        }
    }
}
