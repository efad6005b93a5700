/*
 * Fills one alliance history row. It formats the row's timestamp string as a date joined with "/",
 * then writes each rank entry into the matching name slot, labels it "NO.n" and shows that slot's
 * parent.
 */
using UnityEngine;
using System.Collections;

public class FallenKnightRankListItemRenderer : MonoBehaviour
{
    [System.Serializable  ]
    public class ItemInfo
    {
        public UILabel rankNumberLabel;

        public UILabel displayedNameLabel;

    }

    public UILabel rankedTimeLabel;

    public ItemInfo[] subItemInfos;

    ArrayList rankedList;

    int rankType;

    string rankedTime;

    public void SetData(int type, ArrayList rankList, string rankedTime)
    {
        this.rankedList = rankList;
        this.rankType = type;
        this.rankedTime = rankedTime;
        UpdateUI();
    }

    private void UpdateUI()
    {
        long lTimeStamp = 0;
        // The time string is converted to a long before being formatted as a date.
        DB.DatabaseTools.UpdateData(rankedTime,ref lTimeStamp);
        rankedTimeLabel.text = Utils.FormatTimeYYYYMMDD(lTimeStamp,"/");

        // Nothing is filled when the list has more entries than there are slots.
        if (subItemInfos.Length >= rankedList.Count)
        {
            string strText = string.Empty;
            for (int i = 0; i < rankedList.Count; i++)
            {
                subItemInfos[i].displayedNameLabel.text = string.Empty;
                strText = rankedList[i].ToString();
                // An empty entry is shown as "~", so every filled slot ends up with visible text.
                if (string.IsNullOrEmpty(strText))
                {
                    subItemInfos[i].displayedNameLabel.text = "~";
                }
                else
                {
                    subItemInfos[i].displayedNameLabel.text = strText;
                }
                if (!string.IsNullOrEmpty(subItemInfos[i].displayedNameLabel.text))
                {
                    // Numbering is 1-based: i = 0 shows "NO.1".
                    subItemInfos[i].rankNumberLabel.text = "NO." + (i + 1);
                    subItemInfos[i].rankNumberLabel.transform.parent.gameObject.SetActive(true);
                }
            }
        }

    }

}
