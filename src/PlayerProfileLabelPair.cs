using UnityEngine;

/// <summary>A caption (localization key) and its value in a profile table.</summary>
public class PlayerProfileLabelPair : MonoBehaviour
{
    public UILabel nameLabel;
    public UILabel valueLabel;

    public void UpdateUI(string nameKey, string value)
    {
        if (nameLabel != null)
            nameLabel.text = Utils.XLAT(nameKey);
        if (valueLabel != null)
            valueLabel.text = value;
    }
}
