using System;
using UnityEngine;

/// <summary>
/// this settings class defines all sprites for markers, that "drip" into the map
/// </summary>
[Serializable]
[CreateAssetMenu(menuName = "Settings/SpriteSettings")]
public class SpriteSettings : ScriptableObject
{
	public SpritePlacement[] Sprites;
}
