/*
 * Animal world interaction that adds only the OnbuFoodThrow prefab to the inherited fields.
 */
using System;
using UnityEngine;

[Serializable]
public class OnbuFoodThrowSetting : AnimalWorldInteractionSetting
{
    public OnbuFoodThrow Prefab;
}
