using UnityEngine;

public class BuildQueueShopItem : MonoBehaviour
{
    public UILabel time;
    public UILabel gold;
    public int index;

    public void UpdateUI(string time, string gold, int index)
    {
        this.time.text = time;

        int price = 0;
        // gold is a numeric string parsed into price; price stays 0 if parsing leaves it unchanged.
        DB.DatabaseTools.UpdateData(gold, ref price);
        Utils.SetPriceToLabel(this.gold, price);
        this.index = index;
    }
}
