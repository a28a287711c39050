/*
 * Event arguments that carry a loaded game save as raw bytes.
 */
using System;

namespace Microsoft.Xbox
{
    public class GameSaveLoadedArgs : EventArgs
    {
        public byte[] Data { get; private set; }

        public GameSaveLoadedArgs(byte[] data)
        {
            Data = data;
        }
    }
}
