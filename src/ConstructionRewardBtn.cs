using UnityEngine;

/// <summary>
/// One reward row of the construction screens: its icon, value text and name.
/// </summary>
public class ConstructionRewardBtn : MonoBehaviour
{
    public UITexture mIcon;
    public UILabel mValue;
    public UILabel mName;

    public void SetDetails(string icon, string value, string name)
    {
        if (mIcon != null && !string.IsNullOrEmpty(icon))
        {
            BuilderFactory.Instance.HandyBuild(mIcon, icon, null, true, false, string.Empty);
        }
        if (mValue != null)
        {
            mValue.text = value ?? string.Empty;
        }
        if (mName != null && name != null)
        {
            mName.text = name;
        }
    }
}
