/*
 * Empty asset type, used only as a distinct reference such as AnimalMission.InteractionSetting.
 */
using UnityEngine;

[System.Serializable]
public class AnimalWorldInteractionSetting : ScriptableObjectGUID
{

}
