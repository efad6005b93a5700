/*
 * Shows a single given text string in one label.
 */
using UnityEngine;

public class BlockEntryView : MonoBehaviour
{
    public UILabel contentLabel;

    public void UpdateUI(string content)
    {
        contentLabel.text = content;
    }
}
