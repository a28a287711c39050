// Stand-in for the UnityEngine.EventSystems event data (Unity UI): BaseEventData, PointerEventData, AxisEventData, RaycastResult.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down,
        None
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; }

        public GameObject selectedObject { get; set; }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public MoveDirection moveDir { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        public InputButton button { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}
