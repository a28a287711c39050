// Stand-in for TMPro.TMPro_EventManager and FastAction (TextMeshPro): the text-changed event, raised when a text is set.
using System;
using System.Collections.Generic;

namespace TMPro
{
    public class FastAction<A>
    {
        private readonly List<Action<A>> m_Delegates = new List<Action<A>>();

        public void Add(Action<A> rhs)
        {
            // A handler that is added twice is kept twice and runs twice, whereas TextMeshPro's
            // FastAction ignores the repeat.
            m_Delegates.Add(rhs);
        }

        public void Remove(Action<A> rhs)
        {
            m_Delegates.Remove(rhs);
        }

        public void Call(A a)
        {
            foreach (Action<A> action in m_Delegates.ToArray())
            {
                action(a);
            }
        }
    }

    public static class TMPro_EventManager
    {
        public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();
    }
}
