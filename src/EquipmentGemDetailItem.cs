/*
 * Fills a two-label row with a content string and a value string, unformatted.
 */
using UnityEngine;

public class EquipmentGemDetailItem : MonoBehaviour
{
    [SerializeField] private UILabel _labelContent;
    [SerializeField] private UILabel _labelValue;

    public void SetData(string content, string value)
    {
        _labelContent.text = content;
        _labelValue.text = value;
    }
}
