/*
 * Controller glyph asset with one sprite for each face button, start and select, each trigger and
 * shoulder, the d-pad as a whole and per direction, and each stick and stick press.
 */
using UnityEngine;

public class InputImageSetting : ScriptableObjectGUID
{
    public Sprite ButtonSouth;
    public Sprite ButtonNorth;
    public Sprite ButtonEast;
    public Sprite ButtonWest;
    public Sprite StartButton;
    public Sprite SelectButton;
    public Sprite LeftTrigger;
    public Sprite RightTrigger;
    public Sprite LeftShoulder;
    public Sprite RightShoulder;
    public Sprite Dpad;
    public Sprite DpadUp;
    public Sprite DpadDown;
    public Sprite DpadLeft;
    public Sprite DpadRight;
    public Sprite LeftStick;
    public Sprite RightStick;
    public Sprite LeftStickPress;
    public Sprite RightStickPress;
}
