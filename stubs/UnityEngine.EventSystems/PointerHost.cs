// Host side of pointing at the UI (no Unity counterpart): nothing is laid out, so the host names the UI element (and the
// link of a text) under the mouse, which the pointer enters. It stays pointed at while the mouse stays where it was.
using UnityEngine.InputSystem;

namespace UnityEngine.EventSystems
{
    public static class PointerHost
    {
        private static GameObject _target;
        private static Vector2 _position;

        public static int Link { get; private set; } = -1;

        public static void PointAt(GameObject target, int link)
        {
            _target = target;
            _position = Mouse.current.position.ReadValue();
            Link = link;
            ExecuteEvents.SimulateEnter(target);
        }

        // The element under a screen point, or null.
        public static GameObject Target(Vector2 position) => _target != null && _target.activeInHierarchy && position == _position ? _target : null;
    }
}
