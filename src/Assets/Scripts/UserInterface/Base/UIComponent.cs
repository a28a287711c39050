/*
 * Base for UI panels: Init prepares a panel for a world, and UpdateUi refreshes it.
 */
using UnityEngine;

public abstract class UIComponent : MonoBehaviour
{
    public abstract void Init(World world);

    public abstract void UpdateUi(World world);
}
