/*
 * One selectable flag in the wonder settings grid. Setup stores its server ID and sprite, Selected
 * shows or hides the tick, SetEnable switches the button, and a click passes the ID to
 * onButtonClick.
 */
using UnityEngine;

public class WonderSettingFlagSlot : MonoBehaviour
{
    public System.Action<int> onButtonClick;

    public int serverStoredId;
    public UISprite icon;
    public Transform checker;
    public UIButton BT_checker;

    public void SetEnable(bool enable)
    {
        BT_checker.isEnabled = enable;
    }

    public void Selected(bool isSelected = true)
    {
        checker.gameObject.SetActive(isSelected);
    }

    public void Setup(int inIndex, string iconName)
    {
        serverStoredId = inIndex;
        icon.spriteName = iconName;
    }

    public void OnButtonClick()
    {
        if (onButtonClick != null)
        {
            onButtonClick(serverStoredId);
        }
    }

    public void Reset()
    {
        // Reset is Unity's editor callback; it fills the references from the child objects named
        // Flag and Tick and from this object's button.
        icon = transform.FindChild("Flag").GetComponent<UISprite>();
        checker = transform.FindChild("Tick");
        BT_checker = GetComponent<UIButton>();
    }
}
