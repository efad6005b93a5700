/*
 * Lists the player's equipment scroll chips in a sorted grid and keeps one of them selected. The
 * side panel shows the selected chip, owned versus required count and, when it can tell, the
 * scroll the chip combines into. Synthesis and selling go through EquipmentManager and sell
 * popups. A successful synthesis opens ScrollChipSynthesizeSuccessfullyPopup, which can repeat it.
 * Init subscribes to item database changes and rebuilds itself on each one, so Dispose must be
 * called to drop those handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using System;
using UI;
using I2.Loc;


public class ScrollChipContent : MonoBehaviour
{
    public GameObject empty;
    public UIGrid grid;
    public EquipmentScrollChipComponent template;
    public UIScrollView scrollView;

    public EquipmentScrollChipComponent leftChip;
    public EquipmentScrollComponent scroll;

    public GameObject questionMark;

    public GameObject leftInfo;
    public Icon requireIcon;

    public UILabel descriptionLabel;
    public Icon tipIcon;

    public UIButton synthesizeBtn;

    /// <summary>
    /// Components built from currentList, in the same sorted order, so their indexes line up.
    /// </summary>
    private List<EquipmentScrollChipComponent> contentList;
    List<ConfigEquipmentScrollChipInfo> currentList;
    EquipmentScrollChipComponent current;

    /// <summary>
    /// Kept across rebuilds, so a rebuild after an item change reselects the same chip when it
    /// still exists.
    /// </summary>
    long currentSelectInfoID;
    BagType bagType;

    /// <summary>
    /// Passing -1 keeps the previously stored selection id rather than clearing it.
    /// </summary>
    public void Init(BagType bagType, long selectInfoID = -1)
    {
        // The old grid children are removed first, so repeated Init calls from data changes do not
        // stack duplicate entries.
        ClearGrid();

        this.bagType = bagType;
        current = null;

        if(selectInfoID != -1)
        {
            currentSelectInfoID = selectInfoID;
        }

        var items = ItemBag.Instance.GetConsumableScrollChipItems(bagType);
        currentList = new List<ConfigEquipmentScrollChipInfo>();
        for (int i = 0; i < items.Count; ++i)
        {
            var item = items[i];
            // Each consumable chip item is mapped to its chip config through the item's
            // internalId.
            var info = ConfigManager.inst.GetEquipmentScrollChip(bagType).GetDataByItemID(item.internalId);
            currentList.Add(info);
        }

        // Sorted before the components are built, so grid order and contentList order both follow
        // quality, then level.
        Sort(currentList);

        empty.SetActive(currentList.Count == 0);
        leftInfo.SetActive(currentList.Count > 0);

        contentList = new List<EquipmentScrollChipComponent>();
        for (int i = 0; i < currentList.Count; ++i)
        {
            var go = NGUITools.AddChild(grid.gameObject, template.gameObject);
            go.SetActive(true);
            var c = go.GetComponent<EquipmentScrollChipComponent>();
            c.OnSelectedHandler = OnSelectedHandler;
            contentList.Add(c);
            c.FeedData(new EquipmentScrollChipComponetData(currentList[i], bagType));

            // Restores the stored selection by config id.
            if(c.chipInfo.internalId == currentSelectInfoID)
            {
                current = c;
                current.Select = true;
            }
        }

        // When no stored id matches, for example after the selected chip was used up, the first
        // chip is selected instead.
        if(current == null && contentList.Count > 0)
        {
            current = contentList[0];
            current.Select = true;
        }
        

        if (current != null)
        {
            FeedCurrent();
        }

        // Layout runs after a short delay rather than inside this call, which is the call that
        // just changed the grid's children.
        Utils.ExecuteInSecs(0.01f, () =>
        {
            grid.Reposition();
            scrollView.ResetPosition();
        });

        // Remove-then-add keeps exactly one subscription, even though Init runs again from
        // OnItemDataChanged.
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
        DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;

        DBManager.inst.DB_Item.onDataRemoved -= OnItemDataChanged;
        DBManager.inst.DB_Item.onDataRemoved += OnItemDataChanged;
    }

    public void Dispose()
    {
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
        DBManager.inst.DB_Item.onDataRemoved -= OnItemDataChanged;
    }

    /// <summary>
    /// Any item change or removal rebuilds the whole list, whatever the id, and passes the stored
    /// id so the selection is kept.
    /// </summary>
    void OnItemDataChanged(long itemID)
    {
        Init(bagType, currentSelectInfoID);
    }

    /// <summary>
    /// A click on the chip that is already selected does nothing, and so does any click while
    /// nothing is selected.
    /// </summary>
    void OnSelectedHandler(EquipmentScrollChipComponent selected)
    {
        if (current != null && current.chipInfo.internalId != selected.chipInfo.internalId)
        {
            currentSelectInfoID = selected.chipInfo.internalId;
            current.Select = false;
            current = selected;
            current.Select = true;

            FeedCurrent();
        }
    }
    /// <summary>
    /// Shows the count as owned/required, red when short and white otherwise. For example, 7 owned
    /// with 10 required gives "[FF0000]7[-]/10" and a disabled button, while 12 owned gives a white
    /// "12/10" and an enabled button.
    /// </summary>
    void FeedCurrent()
    {
        leftChip.FeedData(new EquipmentScrollChipComponetData(current.chipInfo, bagType));


        var reqCount = current.chipInfo.combineReqValue;
        var itemCount = ItemBag.Instance.GetItemCount(current.scrollChipComponentData.ItemInfo.internalId);
        var color = reqCount > itemCount ? "[FF0000]" : "[FFFFFF]";

        var requireStr = color + itemCount + "[-]" + "/" + reqCount;
        requireIcon.FeedData(new IconData(current.scrollChipComponentData.ItemInfo.ImagePath, new string[] { requireStr }));

        synthesizeBtn.isEnabled = reqCount <= itemCount;


        currentSelectInfoID = current.chipInfo.internalId;
        var info = ConfigManager.inst.GetEquipmentScrollChipCombine(bagType);
        // The combine target is shown only when the list has exactly one entry. With zero or
        // several entries the panel falls back to the chip's own description and a question mark.
        // When the lookup returns null, none of these panel parts are updated.
        if(info.GetCombineTarget(currentSelectInfoID) != null)
        {
            var isExist = info.GetCombineTarget(currentSelectInfoID).Count == 1;
            if(isExist)
            {
                var id = info.GetCombineTarget(currentSelectInfoID)[0];
                var scrollInfo = ConfigManager.inst.GetEquipmentScroll(bagType).GetData(id);
                var itemID = scrollInfo.itemID;
                var itemInfo = ConfigManager.inst.DB_Items.GetItem(itemID);
                var q = EquipmentConst.QULITY_HEX_COLOR_MAP[scrollInfo.quality];
                // The scroll's name is underlined and coloured by its quality through the
                // quality-to-hex map.
                descriptionLabel.text = ScriptLocalization.GetWithMultyContents("forge_armory_scroll_fragments_synthesize_description", true, "[u][" + q + "]" + itemInfo.LocName + "[/u]");
                
                scroll.gameObject.SetActive(true);
                questionMark.SetActive(false);

                scroll.FeedData(new EquipmentScrollComponetData(scrollInfo, bagType));

                // The tip icon stores the target item id. The click, press and release handlers
                // below read it back to show or hide that item's tip.
                tipIcon.OnIconClickDelegate = OnIconClick;
                tipIcon.OnIconPressDelegate = OnIconPress;
                tipIcon.OnIconRelaseDelegate = OnIconRelease;

                var data = new IconData();
                data.Data = itemID;
                tipIcon.data = data;
            }
            else
            {
                var itemInfo = current.scrollChipComponentData.ItemInfo;
                descriptionLabel.text = itemInfo.LocDescription;

                scroll.gameObject.SetActive(false);
                questionMark.SetActive(true);

                // Cleared handlers keep the tip icon from showing a tip for a target that was not
                // resolved.
                tipIcon.OnIconClickDelegate = null;
                tipIcon.OnIconPressDelegate = null;
                tipIcon.OnIconRelaseDelegate = null;
            }
        }
        
    }

    /// <summary>
    /// A click shows the tip at once; a press shows it after a delay through DelayShowTip; a
    /// release stops it.
    /// </summary>
    void OnIconClick(Icon icon)
    {
        var data = icon.data as IconData;
        if (data != null && data.Data != null)
        {
            var id = (long)data.Data;
            Utils.ShowItemTip(id, tipIcon.transform);
        }
    }

    void OnIconPress(Icon icon)
    {
        var data = icon.data as IconData;
        if (data != null && data.Data != null)
        {
            var id = (long)data.Data;
            Utils.DelayShowTip(id, tipIcon.transform);
        }
    }

    void OnIconRelease(Icon icon)
    {
        Utils.StopShowItemTip();
    }

    void ClearGrid()
    {
        UIUtils.CleanGrid(grid);
    }
    /// <summary>
    /// Combines one batch of the selected chip. chipInfo is captured before the request, so the
    /// result popup names the chip that was used even if the selection changes first. The produced
    /// scroll's config id comes from the reply's "item_property_id" key.
    /// </summary>
    public void OnSynthesizeClick()
    {
        var scrollChipInfo = current.chipInfo;
        EquipmentManager.Instance.CombinScroll(bagType, current.chipInfo.internalId, 1, (ret, data) =>{
            if (ret)
            {
               var hash = data as Hashtable;
               var scrollInfo = ConfigManager.inst.GetEquipmentScroll(bagType).GetData(Utils.TryParseLong(hash, "item_property_id"));
               UIManager.inst.OpenPopup("Equipment/SynthesizeSuccessfullyPopup", 
                   new ScrollChipSynthesizeSuccessfullyPopup.Parameter(){ 
                       bagType = bagType, scrollInfo = scrollInfo, scrollChipInfo = scrollChipInfo,
                       OnViewScroll = (obj) => 
                       {
                           // "View" is forwarded to the enclosing EquipmentTreasuryDlg, which is
                           // looked up when the button is pressed.
                           this.GetComponentInParent<EquipmentTreasuryDlg>().ViewScroll(obj);
                       }
                   });
            }
        });
    }

    public void OnSellClick()
    {
        var itemInfo = ConfigManager.inst.DB_Items.GetItem(current.chipInfo.itemID);
        // The sell popup gets the chip config after it opens and uses it for the wood price.
        var popup = UIManager.inst.OpenPopup("SellScrollChipPopup", new SellItemBasePopup.Parameter(){itemInfo = itemInfo, bagType = bagType}) as SellScrollChipPopup;
        popup.UpdateScrollChipInfo(current.chipInfo);
    }

    /// <summary>
    /// Orders by quality, highest first, and by level, highest first, within the same quality. For
    /// example, quality 3 level 1 comes before quality 2 level 5, and quality 2 level 5 comes
    /// before quality 2 level 2.
    /// </summary>
    private void Sort(List<ConfigEquipmentScrollChipInfo> list)
    {
        list.Sort((x, y) => 
        {
            if(x.quality == y.quality)
            {
                return y.level.CompareTo(x.level);
            }
            else
            {
                return y.quality.CompareTo(x.quality);
            }
            
        });
    }
}

/// <summary>
/// Shows the scroll a synthesis produced and offers to view it or to synthesize again with the same
/// chip. The repeat button is enabled only while the player still owns enough chips.
/// </summary>
public class ScrollChipSynthesizeSuccessfullyPopup : Popup
{
    public EquipmentScrollComponent scrollComponent;
    public UIButton synthesizeBtn; 
    ConfigEquipmentScrollInfo info;
    ConfigEquipmentScrollChipInfo chipInfo;
    Action<long> OnViewScroll;
    BagType bagType;

    public class Parameter : Popup.PopupParameter
    {
        public ConfigEquipmentScrollInfo scrollInfo;
        public ConfigEquipmentScrollChipInfo scrollChipInfo;
        public Action<long> OnViewScroll;
        public BagType bagType;
    }

    /// <summary>
    /// Recounts owned chips by the chip's item id each time it is shown, because the last combine
    /// used some up.
    /// </summary>
    void Init()
    {
        scrollComponent.FeedData(new EquipmentScrollComponetData(info, bagType));

        var reqCount = chipInfo.combineReqValue;
        var itemCount = ItemBag.Instance.GetItemCount(chipInfo.itemID);
        synthesizeBtn.isEnabled = reqCount <= itemCount;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // orgParam must be this class's Parameter; every field is read from it.
        info = (orgParam as ScrollChipSynthesizeSuccessfullyPopup.Parameter).scrollInfo;
        chipInfo = (orgParam as ScrollChipSynthesizeSuccessfullyPopup.Parameter).scrollChipInfo;
        OnViewScroll = (orgParam as ScrollChipSynthesizeSuccessfullyPopup.Parameter).OnViewScroll;
        bagType = (orgParam as ScrollChipSynthesizeSuccessfullyPopup.Parameter).bagType;

        Init();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    public void OnCloseBtnClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    /// <summary>
    /// Closes itself first, then hands the produced scroll's config id to the caller's callback, if
    /// one was given.
    /// </summary>
    public void OnViewBtnClick()
    {
        UIManager.inst.ClosePopup(ID);
        if(OnViewScroll != null)
        {
            OnViewScroll(info.internalId);
        }
    }
    /// <summary>
    /// On success, closes this instance and opens a new one with the new result. The same callback
    /// is passed on, so chained synthesis keeps the "view" behaviour.
    /// </summary>
    public void OnSynthesizeClick()
    {
        EquipmentManager.Instance.CombinScroll(bagType, chipInfo.internalId, 1, (ret, data) => 
        {
            if(ret)
            {
                UIManager.inst.ClosePopup(ID);

                var hash = data as Hashtable;
                var scrollInfo = ConfigManager.inst.GetEquipmentScroll(bagType).GetData(Utils.TryParseLong(hash, "item_property_id"));
                UIManager.inst.OpenPopup("Equipment/SynthesizeSuccessfullyPopup", new ScrollChipSynthesizeSuccessfullyPopup.Parameter(){bagType = bagType, scrollInfo = scrollInfo, scrollChipInfo = chipInfo, OnViewScroll = OnViewScroll});
            }
        });
    }
}
