using UnityEngine;

/// <summary>
/// Base of the light popups that PopupManager opens (no parameter, no lifecycle); Close removes
/// the popup.
/// </summary>
public class PopupBase : MonoBehaviour
{
    public void Close()
    {
        PopupManager.Instance.Close(this);
    }
}
