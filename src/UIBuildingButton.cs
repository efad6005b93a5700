using UnityEngine;


/// <summary>
/// When User executed press event on Building button,we should trigger changing function in CitadelSystem.
/// But,we must get the pressed arguments to see if it should change.
/// However,In this Button Class,we can't get button name,so we write a derived class for auto trigger press event when button is pressed .
/// </summary>
[AddComponentMenu("NGUI/Interaction/Button")]
public class UIBuildingButton : UIButton
{

    public delegate void OnPressed(bool isPressed);
    /// <summary>
    /// Will be triggered when button is pressed
    /// </summary>
    public event OnPressed onPressed ;


    protected override void OnPress(bool isPressed)
    {
        // A disabled button neither raises onPressed nor runs the base press handling.
        if (!base.isEnabled)
        {
            return;
        }
        // Listeners are told before NGUI handles the press, on both press and release.
        if (onPressed != null)
            onPressed(isPressed);
        base.OnPress(isPressed);
    }

}
