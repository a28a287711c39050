/*
 * Shows a software cursor for gamepad play as a UI Image placed at the screen center, with the OS
 * cursor hidden. SetCursor chooses a sprite: if a modification matches the interaction mode,
 * GetCursor picks one using the stored _modState and the negation flag; otherwise the default or
 * hover sprite is used according to the state argument. A null result hides the image. The Image
 * only changes when the chosen sprite or its visibility differs from what is shown.
 */
using System.Collections.Generic;
using MSLib.Linq;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "ScriptableObjects/GamepadCursorSettings")]
[System.Serializable]
public class GamepadCursorSettings : ScriptableObject
{
    public Sprite DefaultCursor;
    public Sprite DefaultHoverCursor;

    public List<GamepadCursorModification> CursorModifications;

    public Vector2 TopRightOffset;
    public Vector2 TopLeftOffset;
    public Vector2 BottomLeftOffset;
    public Vector2 BottomRightOffset;
    public float ToolTipShowDelay;
    public float ToolTipFadeTime;
    
    /// <summary>
    /// Kept on the asset instance, so every caller sharing this asset sees the same state. It is
    /// private without SerializeField, so Unity does not save it into the asset.
    /// </summary>
    CursorState _modState = CursorState.Standard;

    public void SetModState(CursorState state)
    {
        _modState = state;
    }

    public CursorState GetModState()
    {
        return _modState;
    }

    /// <summary>
    /// Disables the Image's GameObject and also hides the OS cursor.
    /// </summary>
    public void HideCursor(Image image)
    {
        image.gameObject.SetActive(false);
        Cursor.visible = false;
    }
    
    /// <summary>
    /// The state argument only matters when no modification matches. Matched modes read _modState,
    /// which is set through SetModState.
    /// </summary>
    public void SetCursor(Image image, InteractionMode mode, bool negativ, CursorState state = CursorState.Standard)
    {
        GamepadCursorModification mod =
            CursorModifications.FirstOrDefault(c => c.Mode == mode);
        
        Sprite cur;
        if (mod != null)
        {
            cur = GetCursor(mod, _modState, negativ);
        }
        else
        {
            cur = state == CursorState.Hover ? DefaultHoverCursor : DefaultCursor;
        }

        // Acts only on a change: a non-null sprite that differs from the shown one, a non-null
        // sprite while the image is inactive, or a null sprite while it is active. A null sprite
        // with an already inactive image does nothing.
        if ((cur != null && image.sprite != cur) || (cur != null && !image.IsActive()) || (cur == null && image.IsActive()))
        {
            if (cur == null)
            {
                HideCursor(image);
                return;
            }
            
            Vector2 centerOfScreen = new Vector2(Screen.width, Screen.height) / 2;
            image.gameObject.SetActive(true);
            image.sprite = cur;
            // SetNativeSize must run first, because the offset below is computed from the rect
            // size it sets.
            image.SetNativeSize();
            
            // Shifts the image so the sprite's pivot lands on the screen center. Dividing
            // sprite.pivot by its pixel size gives a pivot from 0 to 1. Example: a 32x32 rect with
            // rectTransform pivot (0.5,0.5) and sprite pivot (0,32) gives a normalized pivot of
            // (0,1). The offset is then (0.5,-0.5) times 32, which is (16,-16), and that puts the
            // sprite's top-left corner at the center.
            Vector2 offset = (image.rectTransform.pivot -
                              image.sprite.pivot / image.sprite.rect.size) * image.rectTransform.rect.size;
            image.transform.position = centerOfScreen + offset;
            // Clears the hardware cursor texture and hides it, so only the Image is visible.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            Cursor.visible = false;
        }

        
    }

    /// <summary>
    /// Negation sprites are used only when negate and mod.Negatable are both true. Hover falls back
    /// to Cursor, and Action falls back through Hover to Cursor. The negated chains fall back only
    /// to other negated sprites, so the result can be null, which hides the cursor. Example: Action
    /// with negation, with only NegationCursor set, returns NegationCursor.
    /// </summary>
    private Sprite GetCursor(GamepadCursorModification mod, CursorState mode, bool negate)
    {
        return mode switch
        {
            CursorState.Hover when !negate || !mod.Negatable => mod.HoverCursor != null ? mod.HoverCursor : mod.Cursor,
            CursorState.Hover when negate && mod.Negatable => mod.NegationHoverCursor != null
                ? mod.NegationHoverCursor
                : mod.NegationCursor,
            CursorState.Action when !negate || !mod.Negatable => mod.ActionTriggeredCursor != null
                ? mod.ActionTriggeredCursor
                : mod.HoverCursor != null
                    ? mod.HoverCursor
                    : mod.Cursor,
            CursorState.Action when negate && mod.Negatable => mod.NegationActionTriggeredCursor != null
                ? mod.NegationActionTriggeredCursor
                : mod.NegationHoverCursor != null
                    ? mod.NegationHoverCursor
                    : mod.NegationCursor,
            _ when !negate || !mod.Negatable => mod.Cursor,
            _ => mod.NegationCursor
        };
    }


    public enum CursorState
    {
        Standard = 0,
        Hover = 1,
        Action = 2,
    }
}
/// <summary>
/// Per-mode sprite set. Negatable decides whether the three Negation sprites are used at all.
/// </summary>
[System.Serializable]
public class GamepadCursorModification
{
    public InteractionMode Mode;
    public bool Negatable;
    
    public Sprite ActionTriggeredCursor;
    public Sprite HoverCursor;
    public Sprite Cursor;
    
    public Sprite NegationActionTriggeredCursor;
    public Sprite NegationHoverCursor;
    public Sprite NegationCursor;
}
