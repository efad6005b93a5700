/*
 * Uses a lord title item by looking up the title entry keyed by the item's Param1 and asking
 * LordTitlePayload to unlock it. On success it marks the title as unlocked locally and opens that
 * title's detail popup.
 */
using UnityEngine;
using UI;
using System;

public class ItemLordTitleUse : ItemBaseUse
{
    public ItemLordTitleUse(long id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    public ItemLordTitleUse(string id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    protected override void CustomUse(Action<bool, object>resultHandler)
    {
        if (Info != null)
        {
            var mainInfo = ConfigManager.inst.DB_LordTitleMain.Get(Info.Param1);
            if (mainInfo != null)
            {
                // Nothing happens when Info or the title entry is missing, or when the unlock
                // reports failure.
                LordTitlePayload.Instance.UnlockAvatorTitle(mainInfo.internalId, (bool ret, object data) =>
                {
                    //go to lord title unlock page
                    if (ret)
                    {
                        LordTitlePayload.Instance.SetUnlockedStatus(mainInfo.internalId, 1);
                        UIManager.inst.OpenPopup("LordTitle/LordTitleDetailPopup", new LordTitleDetailPopup.Parameter() { lordTitleId = mainInfo.internalId });
                    }
                });
            }
        }
    }
}
