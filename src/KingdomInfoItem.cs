/*
 * Shows one name and value pair by writing the two strings into its two labels.
 */
using UnityEngine;
using UI;

public class KingdomInfoItem : MonoBehaviour
{
    public UILabel label;
    public UILabel value;

    public void SetData(string label, string value)
    {
        this.label.text = label;
        this.value.text = value;
    }
}
