/*
 * Each time this object is enabled, Target becomes the event system's selected object, whatever
 * input device is in use.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ChangeControllerFocusOnEnable : MonoBehaviour
{
    public GameObject Target;

    public void OnEnable()
    {
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(Target);
        }
    }
}
