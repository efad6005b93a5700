using UnityEngine;

/// <summary>
/// Red badge with a count; hidden while the count is zero.
/// </summary>
public class RedDotTipItem : MonoBehaviour
{
    public UILabel countLabel;

    public void SetTipCount(long count)
    {
        NGUITools.SetActive(gameObject, count > 0);
        countLabel.text = count.ToString();
    }
}
