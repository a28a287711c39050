/*
 * Asset holding the list of MusicLayer entries that make up one music setting.
 */
using System.Collections.Generic;
using UnityEngine;

public class MusicSetting : ScriptableObject
{
    public List<MusicLayer> Layers;
}
