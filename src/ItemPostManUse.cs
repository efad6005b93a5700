/*
 * Using this item opens the mail compose dialog; the item's own data is not read.
 */
using UI;

public class ItemPostManUse : ItemBaseUse
{
    public ItemPostManUse(long id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    public ItemPostManUse(string id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    protected override void CustomUse(System.Action<bool, object>resultHandler)
    {
        UIManager.inst.OpenDlg("Mail/MailComposeDlg", null, true, true, true);
    }
}
