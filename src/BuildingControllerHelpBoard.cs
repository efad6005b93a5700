using UnityEngine;
using UI;
using I2.Loc;

/// <summary>
/// Building controller help board.
/// </summary>
public class BuildingControllerHelpBoard : BuildingControllerNew
{
    public void OnBulidngClick()
    {
        // Clicking opens the FAQ.
        AccountManager.Instance.ShowFASQs();
    }
}
