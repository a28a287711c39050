/*
 * Asset pairing a color with a texture. Validate rejects a texture that is set but not
 * CPU-readable.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "ScriptableObjects/FieldSettings")]
public class FieldSettings : ScriptableObjectGUID
{
    public Color TextureColor;
    public Texture2D Texture;

    #region Editor
    /// <summary>
    /// Checks the asset's own Texture field, and a null Texture passes. On failure it writes the
    /// reason into message.
    /// </summary>
    public bool Validate(Texture2D texture, ref string message)
    {
        if (this.Texture != null && !this.Texture.isReadable)
        {
            message = @"Texture has to be readable";
            return false;
        }

        return true;
    }
    #endregion
}
