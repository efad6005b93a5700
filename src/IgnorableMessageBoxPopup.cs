using UnityEngine;
using UI;

/// <summary>
/// Two-button message box with a "don't show again" toggle. A left click with the toggle on is
/// remembered per player under the parameter's key; UIManager.OpenIgnorableMessageBox then runs
/// the left action at once instead of asking.
/// </summary>
public class IgnorableMessageBoxPopup : MessageBoxWith2ButtonsPopup
{
    private const string PREFS_PREFIX = "ignorable_message_box_";

    public new class Parameter : MessageBoxWith2ButtonsPopup.Parameter
    {
        public string key;
    }

    public UIToggle ignoreToggle;

    public static bool IsIgnored(string key)
    {
        return !string.IsNullOrEmpty(key) && PlayerPrefsEx.GetIntByUid(PREFS_PREFIX + key, 0) == 1;
    }

    public override void OnOpen(UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        ignoreToggle.value = false;
    }

    public override void OnLeftBtnClick()
    {
        Parameter param = m_Param as Parameter;
        if (param != null && !string.IsNullOrEmpty(param.key) && ignoreToggle.value)
        {
            PlayerPrefsEx.SetIntByUid(PREFS_PREFIX + param.key, 1);
            PlayerPrefsEx.Save();
        }
        base.OnLeftBtnClick();
    }
}
