/*
 * Shows one reward entry in a war report. SetItem turns the count string into a number for the
 * label, and turns the type string into an equipment config id whose asset filename becomes the
 * icon sprite.
 */
using UnityEngine;

public class WarReportResItem : MonoBehaviour
{
    private const string defaultItem = "helmet";
    public UISprite spriteIcon;
    public UILabel labelCount;

    private Hero_EquipmentData _item;

    public void SetItem(string type, string count)
    {

        long c = 0;
        DB.DatabaseTools.UpdateData(count, ref c);

        this.labelCount.text = Utils.FormatShortThousands(c);

        long tmpNum = 0;
        DB.DatabaseTools.UpdateData(type, ref tmpNum);
        this._item = ConfigManager.inst.DB_Hero_Equipment.GetData(tmpNum);
        // A null or empty asset filename falls back to the "helmet" sprite name held in
        // defaultItem.
        this.spriteIcon.spriteName = !string.IsNullOrEmpty(this._item.Asset_Filename) ? this._item.Asset_Filename : defaultItem;
    }

    public void OnPress(bool isDown)
    {
        if (isDown)
            ShowTooltip();
        else
            HideTooltip();
    }

    public void OnHover(bool isOver)
    {
        if (isOver)
            ShowTooltip();
        else
            HideTooltip();
    }

    private void ShowTooltip()
    {
    }

    private void HideTooltip()
    {
    }
}
