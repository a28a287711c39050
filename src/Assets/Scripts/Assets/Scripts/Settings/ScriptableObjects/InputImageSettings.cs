/*
 * Entry point for controller glyphs, holding only the Xbox sprite set.
 */
using UnityEngine;

public class InputImageSettings : ScriptableObject
{
    public InputImageSetting Xbox;
}
