/*
 * When this object is disabled while a gamepad is connected and an event system exists, controller
 * selection moves to Target.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class ChangeControllerFocusOnDisable : MonoBehaviour
{
    public GameObject Target;

    public void OnDisable()
    {
        if (Gamepad.current != null && EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(Target);
        }
    }
}
