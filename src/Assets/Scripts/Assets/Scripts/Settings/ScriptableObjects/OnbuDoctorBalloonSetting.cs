/*
 * Animal world interaction that adds a body-part location and the OnbuDoctorBalloon prefab to the
 * inherited fields.
 */
using System;
using UnityEngine;

[Serializable]
public class OnbuDoctorBalloonSetting : AnimalWorldInteractionSetting
{
    public OnbuBodypartLocation Location;
    public OnbuDoctorBalloon Prefab;
}
