/*
 * Closes this panel when its OK button reports a press; Init does nothing.
 */
using UnityEngine;

public class DemoWelcomeScreen : PanelBase
{
    public ExposedButton OkButton;
    public override void Init(World world)
    {
        
    }

    public override void UpdateUi(World world)
    {
        if (OkButton.Pressed())
        {
            Show(false);
        }
    }
}
