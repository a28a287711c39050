/*
 * A named array of sprite placements; ToString returns Name, which defaults to Default Sprites.
 */
using System;

[Serializable]
public class SpriteList
{
    public SpritePlacement[] Sprites;
    public string Name = "Default Sprites";

    public override string ToString()
    {
        return Name;
    }
}
