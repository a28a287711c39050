// Stand-in for UnityEngine.UI.Selectable, Navigation and ColorBlock (Unity UI): interactable state, selection, pointer states and
// navigation (explicit, or automatic: by position).
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        /// <summary>
        /// Has only three modes, lacking Unity's Horizontal and Vertical, and numbers them 0 to 2,
        /// whereas Unity's Automatic is 3 and Explicit is 4.
        /// </summary>
        public enum Mode
        {
            None,
            Automatic,
            Explicit
        }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float fadeDuration { get; set; }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        /// <summary>
        /// Unity also offers SpriteSwap and Animation.
        /// </summary>
        public enum Transition
        {
            None,
            ColorTint
        }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        /// <summary>
        /// Every tint is white, so no state looks different; Unity's default block tints the
        /// highlighted, selected, pressed and disabled states gray.
        /// </summary>
        [SerializeField] private ColorBlock m_Colors = new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = Color.white,
            pressedColor = Color.white,
            selectedColor = Color.white,
            disabledColor = Color.white,
            fadeDuration = 0.1f
        };

        private bool m_PointerInside;
        private bool m_PointerDown;
        private bool m_HasSelection;

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }

                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }

                EvaluateAndTransitionToSelectionState();
            }
        }

        public Navigation navigation
        {
            get { return m_Navigation; }
            set { m_Navigation = value; }
        }

        public Transition transition
        {
            get { return m_Transition; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                {
                    return SelectionState.Disabled;
                }

                if (m_PointerDown)
                {
                    return SelectionState.Pressed;
                }

                if (m_HasSelection)
                {
                    return SelectionState.Selected;
                }

                return m_PointerInside ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }

        /// <summary>Interactable, and no enclosing CanvasGroup forbids interaction.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }

            // Walks up to the root even past a CanvasGroup that ignores parent groups, whereas
            // Unity's walk stops at such a group.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                {
                    return false;
                }
            }

            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        public Selectable FindSelectableOnLeft()
        {
            return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnLeft : FindSelectable(Vector3.left);
        }

        public Selectable FindSelectableOnRight()
        {
            return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnRight : FindSelectable(Vector3.right);
        }

        public Selectable FindSelectableOnUp()
        {
            return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnUp : FindSelectable(Vector3.up);
        }

        public Selectable FindSelectableOnDown()
        {
            return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnDown : FindSelectable(Vector3.down);
        }

        // Automatic navigation: the shown, interactable selectable that navigates whose position lies nearest in the direction
        // (nothing where the scene left both at the same place).
        private Selectable FindSelectable(Vector3 direction)
        {
            Selectable best = null;
            float bestScore = 0f;
            if (m_Navigation.mode == Navigation.Mode.Automatic)
            {
                foreach (Selectable other in FindObjectsOfType<Selectable>())
                {
                    // Measures between transform positions along the unrotated direction, whereas
                    // Unity starts at the edge of this RectTransform that faces the direction and
                    // turns the direction by the transform's rotation.
                    Vector3 offset = other.transform.position - transform.position;
                    float dot = Vector3.Dot(direction, offset);
                    if (dot > 0f && dot / offset.sqrMagnitude > bestScore && other.isActiveAndEnabled && other.IsInteractable()
                        && other.navigation.mode != Navigation.Mode.None)
                    {
                        best = other;
                        bestScore = dot / offset.sqrMagnitude;
                    }
                }
            }
            return best;
        }

        /// <summary>Host entry: a left mouse click on this selectable.</summary>
        public void SimulateClick()
        {
            ExecuteEvents.SimulateClick(gameObject);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_HasSelection = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
            m_PointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            m_PointerInside = false;
            m_PointerDown = false;
            m_HasSelection = false;
            DoStateTransition(currentSelectionState, true);
            base.OnDisable();
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }

            m_PointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            m_PointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            m_PointerInside = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            m_PointerInside = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            m_HasSelection = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            m_HasSelection = false;
            EvaluateAndTransitionToSelectionState();
        }

        /// <summary>
        /// Does nothing, so no tint or other transition shows, whereas Unity applies the state's
        /// color, sprite or animation trigger here.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
        }

        private void EvaluateAndTransitionToSelectionState()
        {
            if (IsActive())
            {
                DoStateTransition(currentSelectionState, false);
            }
        }
    }
}
