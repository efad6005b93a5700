using UnityEngine;
using UI;

/// <summary>
/// The "?" button of a screen: a click opens the help popup of its ID.
/// </summary>
public class HelpBtnComponent : MonoBehaviour
{
    public string ID = string.Empty;

    public void OnClick()
    {
        UIManager.inst.OpenPopup("HelpPopup", new HelpPopup.Parameter() { id = ID });
    }
}
