// Stand-in for UnityEngine.EventSystems.ExecuteEvents (Unity UI): sends an event to the handlers on an object; SimulateEnter
// and SimulateClick are the host's mouse moving onto and clicking an object.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static readonly EventFunction<ISelectHandler> selectHandler = (h, d) => h.OnSelect(d);
        public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, d) => h.OnDeselect(d);
        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, d) => h.OnSubmit(d);

        private static GameObject s_PointerOver;

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }

            bool handled = false;
            foreach (Component component in target.GetComponents<Component>())
            {
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                {
                    functor(handler, eventData);
                    handled = true;
                }
            }

            return handled;
        }

        /// <summary>Host entry: the mouse moves onto the object (the one it was on gets the exit, this one the enter).</summary>
        public static void SimulateEnter(GameObject target)
        {
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            if (s_PointerOver != target)
            {
                Execute(s_PointerOver, eventData, pointerExitHandler);
                s_PointerOver = target;
                Execute(target, eventData, pointerEnterHandler);
            }
        }

        /// <summary>Host entry: a left mouse click on the object (enter, down, up, click), as the input module sends it.</summary>
        public static void SimulateClick(GameObject target)
        {
            EventSystem eventSystem = EventSystem.current;
            PointerEventData eventData = new PointerEventData(eventSystem);
            SimulateEnter(target);

            if (eventSystem != null && eventSystem.currentSelectedGameObject != target)
            {
                eventSystem.SetSelectedGameObject(null, eventData);
            }

            Execute(target, eventData, pointerDownHandler);
            Execute(target, eventData, pointerUpHandler);
            Execute(target, eventData, pointerClickHandler);
        }
    }
}
