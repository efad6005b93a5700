/*
 * Shows one condition row's text, with its separator line shown or hidden as the caller asks.
 */
using UnityEngine;

public class ValhallaCelebrationConditionSlot : MonoBehaviour
{
    [SerializeField]
    UILabel _labelDetail;
    [SerializeField]
    UISprite _spriteLine;

    public void SetData(string content, bool showLine)
    {
        _labelDetail.text = content;
        NGUITools.SetActive(_spriteLine.gameObject, showLine);
    }
}
