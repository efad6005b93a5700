/*
 * An item icon that always shows its count label and background and passes the count to the base
 * SetData.
 */
using UnityEngine;

public class MutualAidItemIconRender : ItemIconRenderer {
    public UISprite amountBg;

    public void SetData(long itemID, int itemCount)
    {
        labelCount.gameObject.SetActive(true);
        amountBg.gameObject.SetActive(true);

        int _time = itemCount;
        SetData(itemID, string.Empty, false, _time);
    }
}
