/*
 * Gem item use with a bag capacity guard in front of the usual dispatch. An item with no gem
 * config returns silently. A full bag for the gem's slot blocks non-effect gems, with a toast for
 * lord or dragon knight slots and silently for others. After that it follows NormalUse, except the
 * quantity popup is given the free bag capacity as maxCount.
 */
using UnityEngine;
using UI;

public class ItemGemUse : ItemBaseUse
{
    public ItemGemUse(long id, bool isShopItem = false) : base(id, isShopItem)
    { }

    public ItemGemUse(string id, bool isShopItem = false) : base(id, isShopItem)
    { }

    public override void UseItem(System.Action<bool, object> resultHandler = null)
    {
        ConfigEquipmentGemInfo gem = ConfigManager.inst.DB_EquipmentGem.GetDataByItemId(Info.internalId);
        if (gem == null)
        {
            return;
        }

        // Effect gems skip the full-bag check because they take no bag slot here.
        if (GemManager.Instance.IsGemBagFull(gem.slotType) && gem.gemType != ConfigEquipmentGemInfo.GemType.GemTypeEffect)
        {
            if (gem.slotType == GemConstant.SlotType.lord)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_forge_gemstone_armory_full"), null, 3);
            }
            else if(gem.slotType == GemConstant.SlotType.dragon_knight)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_forge_gemstone_dk_armory_full"), null, 3);
            }
            return;
        }

        // Same dispatch as NormalUse, repeated so maxCount can be set before the popup opens.
        UseType used = Check(Info.internalId);
        switch (used)
        {
            case UseType.DirectlyUse:
                DirectlyUse(resultHandler);
                break;
            case UseType.BatchUse:
                if (Count > 1)
                {
                    ItemUseOrBuyPopup.Parameter param = new ItemUseOrBuyPopup.Parameter();
                    param.item_id = Info.internalId;

                    if (gem.gemType != ConfigEquipmentGemInfo.GemType.GemTypeEffect)
                    {
                        // Capacity is read at open time; for example, 5 owned with 2 free slots
                        // gives maxCount 2.
                        param.maxCount = GemManager.Instance.GetGemBagLeftCapacity(gem.slotType);
                    }

                    UIManager.inst.OpenPopup("ItemUseOrBuyPopup", param);
                }
                else
                {
                    // A single owned gem is used directly, and the earlier full-bag check is the
                    // only capacity check.
                    ItemBag.Instance.UseItem(Info.internalId, 1, null, resultHandler);
                }
                break;
            case UseType.Custom:
            default:
                CustomUse(resultHandler);
                break;
        }
    }
}
