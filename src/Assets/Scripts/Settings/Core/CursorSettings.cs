/*
 * Asset holding hardware cursor textures and tooltip placement values. SetCursor picks a texture
 * for an interaction mode and applies it through Unity's Cursor.SetCursor.
 */
using System.Collections.Generic;
using MSLib.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/CursorSettings")]
[System.Serializable]
public class CursorSettings : ScriptableObject
{
    public Texture2D DefaultCursor;
    public Vector2 DefaultCursorHotspot;
    public Texture2D DefaultHoverCursor;
    public Vector2 DefaultHoverCursorHotspot;
    
    public List<CursorModification> CursorModifications;

    public Vector2 TopRightOffset;
    public Vector2 TopLeftOffset;
    public Vector2 BottomLeftOffset;
    public Vector2 BottomRightOffset;
    public float ToolTipShowDelay;
    public float ToolTipFadeTime;

    /// <summary>
    /// The first modification whose Mode matches wins. In that case hover is ignored, and negative
    /// switches to NegativCursor only when that texture is set, otherwise the normal Cursor is
    /// used. With no match, hover chooses between DefaultHoverCursor and DefaultCursor.
    /// </summary>
    public void SetCursor(InteractionMode mode, bool hover = false, bool negative = false)
    {
        CursorModification mod =
            CursorModifications.FirstOrDefault(c => c.Mode == mode);

        if (mod != null)
        {
            if (negative && mod.NegativCursor != null)
                Cursor.SetCursor(mod.NegativCursor, mod.NegativCursorHotspot, CursorMode.Auto);
            else
                Cursor.SetCursor(mod.Cursor, mod.CursorHotspot, CursorMode.Auto);
        }
        else
        {
            if (hover)
                Cursor.SetCursor(DefaultHoverCursor, DefaultHoverCursorHotspot, CursorMode.Auto);
            else
                Cursor.SetCursor(DefaultCursor, DefaultCursorHotspot, CursorMode.Auto);
        }
    }
}

[System.Serializable]
public class CursorModification
{
    public InteractionMode Mode;
    public Vector2 CursorHotspot;
    public Texture2D Cursor;
    public Vector2 NegativCursorHotspot;
    public Texture2D NegativCursor;
}
