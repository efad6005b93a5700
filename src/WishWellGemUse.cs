using System.Collections;
using UI;

/// <summary>
/// Using a wish-well gem: one gem is spent for a wish at the wish well (the reply is the well's
/// state, as in WishWellPopup), then the wish well opens.
/// </summary>
public class WishWellGemUse : ItemBaseUse
{
    public WishWellGemUse(long id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    public WishWellGemUse(string id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    protected override void CustomUse(System.Action<bool, object> resultHandler)
    {
        ItemBag.Instance.UseItem(Info.internalId, 1, null, (bool ret, object data) =>
        {
            if (ret)
            {
                WishWellPayload.Instance.Decode(data as Hashtable);
                UIManager.inst.OpenPopup("WishWell/WishWellPopup", null);
            }
            if (resultHandler != null)
            {
                resultHandler(ret, data);
            }
        });
    }
}
