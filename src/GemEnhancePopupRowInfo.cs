/*
 * Shows one row of the gem upgrade popup. Setup writes the name and current value, and shows the
 * arrow and next value only when showNextLevel is set. The next value is tinted green when
 * canLevelUp is true and grey otherwise.
 */
using UnityEngine;

public class GemEnhancePopupRowInfo : MonoBehaviour
{
    public UILabel lblCurName;
    public UILabel lblCurValue;
    public UILabel lblNextValue;
    public Transform arrow;

    private readonly Color ColorNextLevel = new Color(0.43f, 0.82f, 0.13f, 1f);
    private readonly Color ColorCurLevel = new Color(0.65f, 0.65f, 0.65f, 1f);

    public void Setup(string name, string value1, string value2, bool canLevelUp, bool showNextLevel = true)
    {
        lblCurName.text = name;
        lblCurValue.text = value1;
        NGUITools.SetActive(arrow.gameObject, showNextLevel);
        NGUITools.SetActive(lblNextValue.gameObject, showNextLevel);
        if (showNextLevel)
        {
            lblNextValue.text = value2;
            if (canLevelUp)
            {
                lblNextValue.color = ColorNextLevel;
            }
            else
            {
                lblNextValue.color = ColorCurLevel;
            }
        }
    }
}
