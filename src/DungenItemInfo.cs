/*
 * Detail panel for one dungeon bag entry. InitUI stores the entry, points one arrow, and shows the
 * item's name, description and total weight. The discard button opens DungeonInventoryDiscardPopup
 * for that item.
 */
using UnityEngine;
using UI;
using I2.Loc;

public class DungenItemInfo:MonoBehaviour
{
    public UISprite[] arrows;

    public int ArrowIndex
    {
        set
        {
            // Only the arrow whose index equals value is shown; a value outside the array, such as
            // -1, hides every arrow.
            for (int i = 0; i < arrows.Length; i++)
            {
                if (i == value)
                {
                    NGUITools.SetActive(arrows[i].gameObject, true);
                }
                else
                {
                    NGUITools.SetActive(arrows[i].gameObject, false);
                }
            }
        }
    }

    public UILabel itemName;
    public UILabel itemDiscription;
    public UILabel weight;

    DB.DragonKnightDungeonData.BagInfo bagInfo;

    public void OnDiscardBtnClick()
    {
        // The whole stack count is passed as amount, and the discard popup uses it as its maximum
        // count.
        UIManager.inst.OpenPopup(DungeonInventoryDiscardPopup.POPUP_TYPE, new DungeonInventoryDiscardPopup.Parameter()
        {
            item_id = bagInfo.itemId,
            amount = bagInfo.count
        });        
    }

    public void InitUI(DB.DragonKnightDungeonData.BagInfo bagInfo,int arrowIndex)
    {
        this.bagInfo = bagInfo;
        ArrowIndex = arrowIndex;
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(bagInfo.itemId);
        itemName.text = itemInfo.LocName;
        itemDiscription.text = itemInfo.LocDescription;
        // Total weight is unit weight times count, e.g. 250 × 8 = 2000, then formatted by
        // Utils.FormatThousands.
        weight.text = Utils.FormatThousands((itemInfo.DungeonWeight * bagInfo.count).ToString());
    }
}
