/*
 * Fills one gift history row, writing the given date and detail strings into their labels
 * unchanged.
 */
using UnityEngine;

public class WonderGiftHistoryItem : MonoBehaviour {

    [SerializeField] protected UILabel m_labelDate;
    [SerializeField] protected UILabel m_labelDetail;

    public void setData(string date, string detail)
    {
        m_labelDate.text = date;
        m_labelDetail.text = detail;
    }
}
