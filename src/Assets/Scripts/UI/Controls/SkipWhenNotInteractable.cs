/*
 * Lets keyboard or gamepad navigation pass over a control that is currently not interactable. When
 * such a control is selected by a directional move, it looks for the next control in the same
 * direction and turns back the opposite way if none is active there. The new selection is made at
 * the end of the frame and carries the chosen direction, so a further non-interactable control
 * keeps the skip going. Selections that do not come from a directional move are left alone.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Controls
{
    public class SkipWhenNotInteractable : MonoBehaviour, ISelectHandler
    {
        /// <summary>
        /// Read in Awake from the same GameObject, and OnSelect relies on it being present.
        /// </summary>
        private Selectable m_Selectable;

        private void Awake()
        {
            m_Selectable = GetComponent<Selectable>();
        }

        public void OnSelect(BaseEventData evData)
        {
            if (m_Selectable.interactable)
            {
                return;
            }

            // Only directional moves are handled; a pointer or scripted selection stays on the
            // non-interactable control.
            if (evData is AxisEventData axisData)
            {
                if (axisData.moveDir == MoveDirection.Left)
                {
                    var newSelect = m_Selectable.FindSelectableOnLeft();
                    // A missing or inactive neighbour reverses the skip. For example, moving left
                    // onto a disabled leftmost button selects the control to its right instead.
                    if (newSelect == null || !newSelect.gameObject.activeInHierarchy)
                    {
                        newSelect = m_Selectable.FindSelectableOnRight();
                        StartCoroutine(DelaySelect(newSelect, MoveDirection.Right));
                    }
                    else
                    {
                        StartCoroutine(DelaySelect(newSelect, MoveDirection.Left));
                    }
                }
                if (axisData.moveDir == MoveDirection.Right)
                {
                    var newSelect = m_Selectable.FindSelectableOnRight();
                    if (newSelect == null || !newSelect.gameObject.activeInHierarchy)
                    {
                        newSelect = m_Selectable.FindSelectableOnLeft();
                        StartCoroutine(DelaySelect(newSelect, MoveDirection.Left));
                    }
                    else
                    {
                        StartCoroutine(DelaySelect(newSelect, MoveDirection.Right));
                    }
                }
                else if (axisData.moveDir == MoveDirection.Up)
                {
                    var newSelect = m_Selectable.FindSelectableOnUp();
                    if (newSelect == null || !newSelect.gameObject.activeInHierarchy)
                    {
                        newSelect = m_Selectable.FindSelectableOnDown();
                        StartCoroutine(DelaySelect(newSelect, MoveDirection.Down));
                    }
                    else
                    {
                        StartCoroutine(DelaySelect(newSelect, MoveDirection.Up));
                    }
                }
                else if (axisData.moveDir == MoveDirection.Down)
                {
                    var newSelect = m_Selectable.FindSelectableOnDown();
                    if (newSelect == null || !newSelect.gameObject.activeInHierarchy)
                    {
                        newSelect = m_Selectable.FindSelectableOnUp();
                        StartCoroutine(DelaySelect(newSelect, MoveDirection.Up));
                    }
                    else
                    {
                        StartCoroutine(DelaySelect(newSelect, MoveDirection.Down));
                    }
                }
            }
        }

        /// <summary>
        /// Waits until the end of the frame because the EventSystem refuses a new selection while
        /// it is still handling the current one.
        /// </summary>
        private IEnumerator DelaySelect(Selectable select, MoveDirection direction)
        {
            yield return new WaitForEndOfFrame();
            if (select != null)
            {
                // The new AxisEventData passes the direction on, so a target that is also
                // non-interactable continues the skip in its own handler.
                EventSystem.current.SetSelectedGameObject(select.gameObject, new AxisEventData(EventSystem.current)
                {
                    selectedObject = select.gameObject,
                    moveDir = direction
                });
            }
            else
            {
                // Reached when even the fallback direction has no neighbour.
                Debug.LogWarning("Please make sure your explicit navigation is configured correctly.");
            }
        }
    }
}
