// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): the current event system and its selected object, with the
// input module's step: UI/Navigate moves the selection along the selected object's navigation (its select event carries
// the move), UI/Submit submits it.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private bool m_Selecting;

        public static EventSystem current
        {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_Selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }

            if (selected == m_CurrentSelected)
            {
                return;
            }

            m_Selecting = true;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_Selecting = false;
        }

        private void Update()
        {
            Selectable selected = m_CurrentSelected != null ? m_CurrentSelected.GetComponent<Selectable>() : null;
            // With no Selectable on the selection nothing is sent, not even submit; Unity's input
            // module submits to any selected object.
            if (selected == null)
            {
                return;
            }
            InputAction navigate = InputActionAsset.FindLoadedAction("UI/Navigate");
            InputAction submit = InputActionAsset.FindLoadedAction("UI/Submit");
            if (navigate != null && navigate.WasPerformedThisFrame())
            {
                Vector2 move = navigate.ReadValue<Vector2>();
                AxisEventData axis = new AxisEventData(this);
                axis.moveDir = Mathf.Abs(move.x) > Mathf.Abs(move.y)
                    ? move.x > 0f ? MoveDirection.Right : MoveDirection.Left
                    : move.y > 0f ? MoveDirection.Up : MoveDirection.Down;
                // The stub picks the neighbour itself; Unity sends a move event to the selected
                // object, whose OnMove does the navigation, and repeats held moves after a delay.
                Selectable next = axis.moveDir == MoveDirection.Right ? selected.FindSelectableOnRight()
                    : axis.moveDir == MoveDirection.Left ? selected.FindSelectableOnLeft()
                    : axis.moveDir == MoveDirection.Up ? selected.FindSelectableOnUp() : selected.FindSelectableOnDown();
                if (next != null)
                {
                    SetSelectedGameObject(next.gameObject, axis);
                }
            }
            else if (submit != null && submit.WasPressedThisFrame())
            {
                ExecuteEvents.Execute(m_CurrentSelected, new BaseEventData(this), ExecuteEvents.submitHandler);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }
    }
}
