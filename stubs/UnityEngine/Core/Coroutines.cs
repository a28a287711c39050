// Stand-in for UnityEngine's yield instructions and Coroutine (Unity engine): what a coroutine may wait on.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Wait;
        internal float WaitUntil;
        internal int WaitFrame;
        internal long WaitSerial;
        internal bool Done;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    /// <summary>
    /// Unity derives this from CustomYieldInstruction; here it is a plain class that EngineLoop
    /// recognises by type.
    /// </summary>
    public class WaitForSecondsRealtime
    {
        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
