/*
 * Shows the dungeon bag as a grid of slots in rows of ITEM_COUNT, with an info panel that opens
 * under the row of the tapped item. Labels show the item count and carried capacity against their
 * limits. InitUI rebuilds every slot from the knight and dungeon records, on show and whenever
 * dungeon data changes or is removed; OnShow subscribes to those events and OnHide unsubscribes.
 * Slot renderers are created once and reused by index.
 */
using System.Collections.Generic;
using UnityEngine;
using DB;
using UI;

public class DragonKnightDungeonInventoryPopup : Popup
{
    private const int ITEM_COUNT = 5;
    
    public const string POPUP_TYPE = "DragonKnight/DragonKnightDungeonInventoryPopup";
    public DungenItemRender itemRender;
    public DungenItemInfo info;
    public UIDiv div;
    public UILabel bagCount;
    public UILabel capacityLabel;
    private DungenItemRender selectedRender = null;
    private List<DungenItemRender> displayList = new List<DungenItemRender>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        InitUI();
        DBManager.inst.DB_DragonKnightDungeon.onDataChanged += OnDungeonChanged;
        DBManager.inst.DB_DragonKnightDungeon.onDataRemove += OnDungeonChanged;
    }

    private void OnDungeonChanged(DragonKnightDungeonData dungeonData)
    {
        InitUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        DBManager.inst.DB_DragonKnightDungeon.onDataChanged -= OnDungeonChanged;
        DBManager.inst.DB_DragonKnightDungeon.onDataRemove -= OnDungeonChanged;
    }

    public void OnCloseBtnClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    private void InitUI()
    {
        long maxBagCount = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0).BagAmount;
        long capacity = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0).Capacity;
        info.gameObject.SetActive(false);
        Dictionary<long, DragonKnightDungeonData.BagInfo> bagData = DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData(0).BagData;
		// Shows two extra rows beyond the larger of the bag limit and the stored item count,
		// rounded down to whole rows. A limit of 12 with 3 items gives (12 / 5 + 2) * 5 = 20
		// slots.
		int showCount = (UnityEngine.Mathf.Max((int)maxBagCount, bagData.Count)/ITEM_COUNT + 2) * ITEM_COUNT;

        List<DragonKnightDungeonData.BagInfo> itemData = new List<DragonKnightDungeonData.BagInfo>();
        // Slot order follows the dictionary's enumeration order.
        foreach(KeyValuePair<long, DragonKnightDungeonData.BagInfo> pair in bagData)
        {
            itemData.Add(pair.Value);
        }
        for (int i = 0; i < showCount; i++)
        {
            DungenItemRender one;
            DragonKnightDungeonData.BagInfo bag = i < itemData.Count ? itemData[i] : null;
            // displayList only grows. Renderers are added when more slots are needed and reused by
            // index otherwise.
            if( i >= displayList.Count)
            {
                GameObject item = NGUITools.AddChild(div.gameObject, itemRender.gameObject);
                item.SetActive(true);
                one = item.GetComponent<DungenItemRender>();
                displayList.Add(one);
            }
            else
            {
                one = displayList[i];
            }
            one.OnSelectedItemDelegate = OnItemClickHandler;
            // A slot is locked when it holds no item and its index is at or past the bag limit.
            // With a limit of 12, empty slots 12 to 19 are locked.
            DungenItemRenderData data = new DungenItemRenderData(bag, i, bag == null && i >= maxBagCount);
            one.FeedData(data);
            one.Selected = false;
            one.index = i;
        }
        div.Reposition();
        int currentBagCount = DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData(0).CurrentBagCount;
        bagCount.text = Utils.FormatThousands(currentBagCount.ToString()) + "/" + Utils.FormatThousands(maxBagCount.ToString());
        // Both counters turn red once the current value reaches its limit.
        bagCount.color = currentBagCount >= maxBagCount ? UnityEngine.Color.red : UnityEngine.Color.white;
        long currentBagCapacity = DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData(0).CurrentBagCapacity;
        capacityLabel.text = Utils.FormatThousands(currentBagCapacity.ToString()) + "/" + Utils.FormatThousands(capacity.ToString());
        capacityLabel.color = currentBagCapacity >= capacity ? UnityEngine.Color.red : UnityEngine.Color.white;
    }

    private void OnItemClickHandler(DungenItemRender select)
    {
        if (select.Selected)
        {
            if(selectedRender != null && select.index != selectedRender.index)
            {
                selectedRender.Selected = false;
            }
            selectedRender = select;
            info.gameObject.SetActive(true);
            // The info panel is placed after the last slot of the selected row: index 7 gives (7 /
            // 5 + 1) * 5 = 10, just after slots 5 to 9. With one row or fewer, the panel goes
            // after all slots. The column 7 % 5 = 2 is passed to the panel.
            int sibleIndex = displayList.Count > ITEM_COUNT ?(selectedRender.index /ITEM_COUNT + 1) *  ITEM_COUNT :displayList.Count;
            
            info.transform.SetSiblingIndex(sibleIndex);
            info.InitUI(selectedRender.renderData.bagInfo, selectedRender.index % ITEM_COUNT);
        }
        else
        {
            info.gameObject.SetActive(false);
        }
        div.Reposition();
    }
}
