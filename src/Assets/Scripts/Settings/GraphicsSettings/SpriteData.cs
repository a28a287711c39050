using System;
using UnityEngine;

/// <summary>
/// A sprite of the texture atlas as the billboard renderer draws it: its rectangle in the atlas texture array,
/// pivot and size in world units. Filled from the Unity sprite by Init.
/// </summary>
[Serializable]
public class SpriteData
{
    public Sprite Sprite;

    [NonSerialized] public Vector4 UVRect;
    [NonSerialized] public Vector3 Pivot;
    [NonSerialized] public Vector3 FlippedPivot;
    [NonSerialized] public Vector3 Offset;
    [NonSerialized] public Vector3 Scale;
    [NonSerialized] public byte TextureIndex;
    [NonSerialized] public bool Initialized;

    public void Init()
    {
        Init(Vector3.zero);
    }

    /// <summary>
    /// UVRect is (uMin, uMax, vMin, vMax) so that swapping x and y mirrors the sprite.
    /// </summary>
    public void Init(Vector3 offset)
    {
        Offset = offset;
        if (Sprite == null)
            return;

        var texture = Sprite.texture;
        var rect = Sprite.rect;
        float pixelsPerUnit = Sprite.pixelsPerUnit > 0 ? Sprite.pixelsPerUnit : 100;
        if (Game.Settings.TextureToIndex != null && texture != null && Game.Settings.TextureToIndex.TryGetValue(texture, out byte index))
            TextureIndex = index;

        float width = texture != null && texture.width > 0 ? texture.width : rect.width;
        float height = texture != null && texture.height > 0 ? texture.height : rect.height;
        UVRect = new Vector4(rect.xMin / width, rect.xMax / width, rect.yMin / height, rect.yMax / height);

        var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 1);
        Scale = size;
        Pivot = new Vector3(Sprite.pivot.x / pixelsPerUnit, Sprite.pivot.y / pixelsPerUnit, 0);
        FlippedPivot = new Vector3(size.x - Pivot.x, Pivot.y, 0);
        Initialized = true;
    }
}
