/*
 * Sets a title label's text with markup encoding on; the popup uses it for titles and subtitles.
 */
using UnityEngine;

public class EquipmentEffectTitleItem : MonoBehaviour
{
    [SerializeField] private UILabel _labelTitle;

    public void SetData(string title)
    {
        _labelTitle.supportEncoding = true;
        _labelTitle.text = title;
    }
}
