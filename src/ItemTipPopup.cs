/*
 * Builds an item tooltip popup. On open it reads the item id and options from Parameter, looks up
 * the item's static entry and shows the section view that fits its type. When no entry exists and
 * a custom tip was asked for, it shows a custom section instead. That pass also gathers the
 * benefits, suit group, gem-slot flag and inventory data that later steps read. On show, UpdateUI
 * queues benefit, gem, suit, sub-content and positioning steps that Update runs one per frame;
 * each step adds its widget to the current container and moves on to the next container when one
 * is full.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;
using Newtonsoft.Json;
using NGUI.Lorlato;
using Ext;

public class ItemTipPopup : Popup
{
    /// <summary>
    /// Grid root that holds the tip's content; the gem and suit items are first created under it,
    /// and ResetPosition moves it beside the focus widget.
    /// </summary>
    public UIGrid UIRoot;

    private long _itemId;

    //[ContentEquipInfo]
    public ItemTipBaseInfo normalInfo;
    public ItemTipEquipInfo equipInfo;

    public ItemTipScrollInfo scrollInfo;
    public ItemTipChipInfo chipInfo;

    public EquipmentBenefits benefitContent;

    public ItemTipHeroChipInfo heroChipInfo;
    public ItemTipHeroInfo heroInfo;
    public ItemTipCustomInfo customInfo;
    public ItemTipLordTitleInfo titleInfo;

    /// <summary>
    /// Containers are filled in order and _index picks the current one; Current indexes the array
    /// directly, so it needs at least one entry.
    /// </summary>
    public ItemTipContainer[] containers;

    private EquipmentSuitItem suitItem;
    private EquipmentGemItem gemItem;

    /// <summary>
    /// Section for altar summon and chest items; AddSubContents gives each of its sub-contents a
    /// container of its own.
    /// </summary>
    public ItemTipDropItemInfo dropIemInfo;

    /// <summary>
    /// Suit group of the shown equipment; zero, either the default or the value returned when the
    /// config is missing, makes AddSuit add nothing.
    /// </summary>
    private long suitGroupId;
    private Benefits benefits;
    /// <summary>
    /// AddGems takes its data from the first of inventoryItemData, scrollStaticInfo and
    /// equipmentInfo that is not null.
    /// </summary>
    private ConfigEquipmentScrollInfo scrollStaticInfo;
    private ConfigEquipmentMainInfo equipmentInfo;
    private InventoryItemData inventoryItemData;

    /// <summary>
    /// Equipment bag the item belongs to, passed on to the gem and suit items; Check sets it only
    /// for the equipment families, so other types keep the previous value.
    /// </summary>
    private BagType bagType = BagType.DragonKnight;

    /// <summary>
    /// Pending frame-delayed steps; drained by Update only once UpdateUI has set _tasksStarted.
    /// </summary>
    private Queue<DelayTask> _task = new Queue<DelayTask>();

    /// <summary>
    /// Reported by the equip, scroll or chip view in Check; AddGems builds a gem item only when
    /// this is true.
    /// </summary>
    private bool hadGemSlots = false;

    /// <summary>
    /// Extra widgets from the drop-item section; other item types leave this empty.
    /// </summary>
    private List<GameObject> subContents = new List<GameObject>();

    /// <summary>
    /// Section chosen by Check; UpdateUI reads it to add a container refresh for hero cards and
    /// hero chips.
    /// </summary>
    private enum TipType
    {
        Normal,
        Equip,
        Scroll,
        Hero,
        HeroChip,
        Chip,
        LordTitle,
        DropItem,
        Custom,
    }

    /// <summary>
    /// Each pass empties the queue and ticks every task once, then puts back the tasks still
    /// waiting in their original order. A task with DelayFrame d therefore runs on the (d+1)th pass
    /// after it was queued.
    /// </summary>
    private void Update()
    {
        if (!_tasksStarted)
        {
            return;
        }

        if (_task.Count == 0)
        {
            return;
        }

        // Waiting tasks are collected apart; re-queuing them inside the while loop would keep it
        // ticking them within the same frame.
        List<DelayTask> check = new List<DelayTask>();
        while (_task.Count > 0)
        {
            DelayTask task = _task.Dequeue();
            if (!task.Execute())
            {
                check.Add(task);
            }
        }

        _task.Clear();

        if (check.Count > 0)
        {
            for (int i = 0; i < check.Count; i++)
            {
                _task.Enqueue(check[i]);
            }
        }
    }

    /// <summary>
    /// A step that waits a number of Update passes and then runs its action once.
    /// </summary>
    class DelayTask
    {
        public Action OnExecute;
        public int DelayFrame = 1;

        /// <summary>
        /// Counts down and returns false while frames remain; at zero it runs the action, if any,
        /// and returns true so Update drops it. Example: DelayFrame 2 returns false, then false,
        /// and runs on the third call.
        /// </summary>
        public bool Execute()
        {
            if (DelayFrame > 0)
            {
                DelayFrame--;
                return false;
            }

            if (OnExecute != null)
            {
                OnExecute();
            }

            return true;
        }
    }

    private void AddTask(int delay, Action handler)
    {
        DelayTask task = new DelayTask();
        task.DelayFrame = delay;
        task.OnExecute = handler;

        _task.Enqueue(task);
    }

    private int _index = 0;

    /// <summary>
    /// Once _index passes the end of the array this keeps returning the last container, so extra
    /// NextContainer calls pile content into it.
    /// </summary>
    private ItemTipContainer Current
    {
        get
        {
            if (containers.Length > _index)
            {
                return containers[_index];
            }

            return containers[containers.Length - 1];
        }
    }

    UnityEngine.Transform focus;
    private bool _tasksStarted = false;

    /// <summary>
    /// focus is the widget the tip is placed beside and must be set, since AddGems, AddSuit and
    /// ResetPosition read it; customItemTipData is used only when customTip is true and itemId has
    /// no item entry.
    /// </summary>
    public class Parameter : PopupParameter
    {
        public long itemId;
        public UnityEngine.Transform focus;
        public long equipmentId;
        public long userId;
        public int enhanced;
        public bool customTip;
        public ItemTipCustomInfo.ItemTipData customItemTipData;

        /// <summary>
        /// Optional; when given it takes precedence over the data the equipment section looks up,
        /// and the gem and suit items are fed from it.
        /// </summary>
        public InventoryItemData inventoryItemData;
    }

    /// <summary>
    /// Parameters are copied before ResetItems because Check reads them to pick and fill the
    /// section view.
    /// </summary>
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        var tempParam = orgParam as Parameter;

        _itemId = tempParam.itemId;
        focus = tempParam.focus;
        equipmentId = tempParam.equipmentId;
        userId = tempParam.userId;
        _enhanced = tempParam.enhanced;
        _customTip = tempParam.customTip;
        _customItemTipData = tempParam.customItemTipData;

        inventoryItemData = tempParam.inventoryItemData;

        ResetItems();
        AddEventHandler();
    }

    /// <summary>
    /// Layout work starts here, after OnOpen has chosen the section and gathered its data.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        UpdateUI();
    }

    public long equipmentId;
    private long userId;

    private int _enhanced;
    private bool _customTip;
    private ItemTipCustomInfo.ItemTipData _customItemTipData;

    TipType _currentType = TipType.Normal;

    /// <summary>
    /// Picks the section view from the item type, activates it, feeds it the item id and pulls the
    /// extra data later steps need. Only the equipment, scroll and chip branches set suitGroupId
    /// and hadGemSlots. Nothing is added when the id has no item entry and customTip is false.
    /// </summary>
    private void Check()
    {
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(_itemId);
        GameObject goob = null;
        if (item != null)
        {
            switch (item.Type)
            {
                case ItemBag.ItemType.equipment:
                case ItemBag.ItemType.dk_equipment:
                    {
                        _currentType = TipType.Equip;
                        NGUITools.SetActive(equipInfo.gameObject, true);
                        equipInfo.SetData(_itemId, equipmentId, userId, _enhanced);
                        benefits = equipInfo.GetBenefit();
                        goob = equipInfo.gameObject;

                        suitGroupId = equipInfo.GetEquipSuitID();

                        // Inventory data supplied by the caller wins over the data the equipment
                        // view found.
                        inventoryItemData = inventoryItemData != null ? inventoryItemData : equipInfo.GetInventoryItemData();
                        equipmentInfo = equipInfo.GetEquipmentInfo();

                        hadGemSlots = equipInfo.HadGemSlots();
                    }
                    break;
                case ItemBag.ItemType.equipment_scroll:
                case ItemBag.ItemType.dk_equipment_scroll:
                    {
                        _currentType = TipType.Scroll;
                        NGUITools.SetActive(scrollInfo.gameObject, true);
                        scrollInfo.SetData(_itemId);
                        goob = scrollInfo.gameObject;

                        benefits = scrollInfo.GetBenefit();
                        suitGroupId = scrollInfo.GetEquipSuitID();

                        scrollStaticInfo = scrollInfo.GetScrollInfo();
                        hadGemSlots = scrollInfo.HadGemSlots();
                    }
                    break;
                case ItemBag.ItemType.equipment_scroll_chip:
                case ItemBag.ItemType.dk_equipment_scroll_chip:
                    {
                        _currentType = TipType.Chip;
                        NGUITools.SetActive(chipInfo.gameObject, true);
                        chipInfo.SetData(_itemId);
                        goob = chipInfo.gameObject;

                        benefits = chipInfo.GetBenefit();

                        suitGroupId = chipInfo.GetEquipSuitID();

                        scrollStaticInfo = chipInfo.GetScrollInfo();
                        hadGemSlots = chipInfo.HadGemSlots();
                    }
                    break;
                case ItemBag.ItemType.parliament_hero_card:
                    {
                        _currentType = TipType.Hero;
                        NGUITools.SetActive(heroInfo.gameObject, true);
                        heroInfo.SetData(_itemId);
                        goob = heroInfo.gameObject;
                    }
                    break;
                case ItemBag.ItemType.parliament_hero_card_chip:
                    {
                        _currentType = TipType.HeroChip;
                        NGUITools.SetActive(heroChipInfo.gameObject, true);
                        heroChipInfo.SetData(_itemId);
                        goob = heroChipInfo.gameObject;
                    }
                    break;
                case ItemBag.ItemType.lord_title:
                    {
                        _currentType = TipType.LordTitle;
                        NGUITools.SetActive(titleInfo.gameObject, true);
                        titleInfo.SetData(_itemId);
                        goob = titleInfo.gameObject;

                        benefits = titleInfo.GetBenefit();
                    }
                    break;
                case ItemBag.ItemType.altar_summon:
                case ItemBag.ItemType.chest:
                    {
                        _currentType = TipType.DropItem;

                        NGUITools.SetActive(dropIemInfo.gameObject, true);
                        dropIemInfo.SetData(_itemId);
                        goob = dropIemInfo.gameObject;
                        // The drop section hands back its extra widgets for AddSubContents to
                        // spread over further containers.
                        subContents = dropIemInfo.GetSubContents() ;
                    }
                    break;
                default:
                    {
                        _currentType = TipType.Normal;
                        NGUITools.SetActive(normalInfo.gameObject, true);
                        normalInfo.SetData(_itemId);
                        goob = normalInfo.gameObject;
                    }
                    break;
            }

            // Dragon-knight families map to their own bag and plain equipment families to the hero
            // bag; other types leave bagType unchanged.
            if (item.Type == ItemBag.ItemType.dk_equipment || item.Type == ItemBag.ItemType.dk_equipment_scroll || item.Type == ItemBag.ItemType.dk_equipment_scroll_chip)
            {
                bagType = BagType.DragonKnight;
            }
            else if (item.Type == ItemBag.ItemType.equipment || item.Type == ItemBag.ItemType.equipment_scroll || item.Type == ItemBag.ItemType.equipment_scroll_chip)
            {
                bagType = BagType.Hero;
            }
        }
        else
        {
            // A custom tip is shown only when the id matches no item entry.
            if (_customTip)
            {
                _currentType = TipType.Custom;

                NGUITools.SetActive(customInfo.gameObject, true);
                customInfo.SetData(_customItemTipData);
                goob = customInfo.gameObject;
            }
        }

        // The chosen section is added to the current container ahead of every queued step.
        if(goob != null)
        {
            Current.AddChild(goob);
        }
    }

    /// <summary>
    /// Hides the section views before Check turns on the one for this item.
    /// </summary>
    private void ResetItems()
    {
        NGUITools.SetActive(normalInfo.gameObject, false);
        NGUITools.SetActive(equipInfo.gameObject, false);
        NGUITools.SetActive(scrollInfo.gameObject, false);
        NGUITools.SetActive(chipInfo.gameObject, false);
        NGUITools.SetActive(heroInfo.gameObject, false);
        NGUITools.SetActive(titleInfo.gameObject, false);
        NGUITools.SetActive(dropIemInfo.gameObject, false);

        Check();
    }

    /// <summary>
    /// Set by OnDestroy; the Add steps and ResetPosition check it and return without doing anything
    /// once it is set.
    /// </summary>
    private bool _isDestroy = false;

    void OnDestroy()
    {
        _isDestroy = true;
    }

    private void RefreshCurrentContainer()
    {
        Current.RefreshTable();
    }

    /// <summary>
    /// Queues the layout steps with rising delays so they run one per frame in a fixed order:
    /// benefits, gems, suit, sub-contents, then position. Position goes last because it measures
    /// UIRoot after everything has been added. Hero and hero-chip tips get a container refresh
    /// first, which pushes each later step back one frame. Example: for a normal item the delays
    /// are 1 to 5, so benefits run on the second Update pass and positioning on the sixth.
    /// </summary>
    private void UpdateUI()
    {
        int delay = 1;

        if (_currentType == TipType.Hero || _currentType == TipType.HeroChip)
        {
            AddTask(delay++, RefreshCurrentContainer);
        }

        _tasksStarted = true;
        AddTask(delay++, AddBenefits);
        AddTask(delay++, AddGems);
        AddTask(delay++, AddSuit);
        AddTask(delay++, AddSubContents);
        AddTask(delay++, ResetPosition);
    }

    /// <summary>
    /// NextContainer advances before every AddChild, so n sub-contents go into the next n
    /// containers, or into the last one once the array runs out.
    /// </summary>
    private void AddSubContents()
    {
        if(_isDestroy)
        {
            return;
        }

        for (int i = 0; i < subContents.Count; i++ )
        {
            var goob = subContents[i];
            goob.SetActive(true);
            NextContainer();
            Current.AddChild(goob);
        }
    }

    /// <summary>
    /// Moves UIRoot beside the focus widget, keeping it inside a box of half the UI root's manual
    /// width and height either side of the centre. Horizontally it tries the focus's right edge,
    /// then the left side, then pins to the left bound. Vertically it tries the focus top extending
    /// down, then the focus bottom extending up, then pins to the top bound.
    /// </summary>
    private void ResetPosition()
    {
        if(_isDestroy)
        {
            return;
        }

        UnityEngine.Vector3 fcsPos = transform.InverseTransformPoint(focus.position);
        UnityEngine.Bounds element = NGUIMath.CalculateRelativeWidgetBounds(focus);
        UnityEngine.Bounds fcsSize = NGUIMath.CalculateRelativeWidgetBounds(transform, focus);
        UnityEngine.Bounds itmSize = NGUIMath.CalculateRelativeWidgetBounds(UIRoot.transform);
        int width = UIManager.inst.uiRoot.manualWidth / 2;
        int height = UIManager.inst.uiRoot.manualHeight / 2;
        UnityEngine.Vector3 ltpUI = UIRoot.transform.localPosition;
        // Focus bounds are measured in this popup's space and truncated to whole units.
        int maxX = (int)fcsSize.max.x;
        int maxY = (int)fcsSize.max.y;
        int minX = (int)fcsSize.min.x;
        int minY = (int)fcsSize.min.y;
        int itmW = (int)itmSize.size.x;
        int itmH = (int)itmSize.size.y;
        int transX = 0;
        int transY = -1;
        // Example: manualWidth 1280 gives width 640. With focus maxX 300, minX 100 and a tip 400
        // wide, 700 is not below 640, but 100 - 400 = -300 is above -640, so transX becomes -300.
        if (maxX + itmW < width)
        {
            //右
            transX = maxX;
        }
        else if (minX - itmW > -width)
        {
            transX = minX - itmW;
        }
        else
        {
            //左
            transX = -width;
        }

        // Example: manualHeight 720 gives height 360. With focus maxY 200 and a tip 500 tall, 200
        // - 500 = -300 is above -360, so transY is the focus top, 200.
        if (maxY - itmH > -height)
        {
            transY = maxY;
        }
        else if (minY + itmH < height)
        {
            transY = minY + itmH;
        }
        else
        {
            transY = height;
        }

        ltpUI.x = transX;
        ltpUI.y = transY;
        UIRoot.transform.localPosition = ltpUI;
    }

    /// <summary>
    /// Disposes the normal, hero-chip and hero sections and clears those fields.
    /// </summary>
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        RemoveEventHandler();

        if (normalInfo != null)
        {
            normalInfo.Dispose();
            normalInfo = null;
        }

        if (heroChipInfo != null)
        {
            heroChipInfo.Dispose();
            heroChipInfo = null;
        }

        if (heroInfo != null)
        {
            heroInfo.Dispose();
            heroInfo = null;
        }
    }

    private void AddEventHandler()
    {

    }

    private void RemoveEventHandler()
    {

    }

    /// <summary>
    /// Adds the benefit list only when Check found benefits; it joins the current container without
    /// a fullness check.
    /// </summary>
    private void AddBenefits()
    {
        if(_isDestroy)
        {
            return;
        }

        if (benefits != null)
        {
            NGUITools.SetActive(benefitContent.gameObject, true);
            benefitContent.Init(benefits);
            Current.AddChild(benefitContent.gameObject);
        }
    }

    /// <summary>
    /// Copies the gem prefab under UIRoot and unloads the asset once the copy exists. Its data
    /// comes from inventory data first, then the scroll config, then the equipment config; with
    /// none of these it is added without data. IsFull decides whether to move to the next container
    /// first, and the 0.68 scale is applied only after the item has been added.
    /// </summary>
    private void AddGems()
    {
        if(_isDestroy)
        {
            return;
        }

        if (hadGemSlots)
        {
            GameObject gob = AssetManager.Instance.Load("Prefab/UI/Common/EquipmentGemItem") as GameObject;
            gob = Utils.DuplicateGOB(gob, UIRoot.transform);
            gob.transform.localScale = UnityEngine.Vector3.one;
            gob.transform.localPosition = UnityEngine.Vector3.zero;
            gob.SetActive(true);
            AssetManager.Instance.UnLoadAsset("Prefab/UI/Common/EquipmentGemItem");
            gemItem = gob.GetComponent<EquipmentGemItem>();

            if (inventoryItemData != null)
            {
                gemItem.SetData(inventoryItemData);
            }
            else if (scrollStaticInfo != null)
            {
                gemItem.SetData(bagType, scrollStaticInfo);
            }
            else if (equipmentInfo != null)
            {
                gemItem.SetData(bagType, equipmentInfo.internalId);
            }

            if (Current.IsFull(gemItem.gameObject, focus.localPosition))
            {
                NextContainer();
            }
            Current.AddChild(gemItem.gameObject);

            var scale = gob.transform.localScale;

            scale.x = scale.y = 0.68f;
            scale.z = 1.0f;

            gob.transform.localScale = scale;
        }
    }

    /// <summary>
    /// Builds and places the suit item with the same steps as AddGems, but only for a positive
    /// suitGroupId. With inventory data, the owner uid and the data come from it; otherwise the
    /// local player's uid is passed with no item data.
    /// </summary>
    private void AddSuit()
    {
        if(_isDestroy)
        {
            return;
        }

        if (suitGroupId > 0)
        {
            GameObject gob = AssetManager.Instance.Load("Prefab/UI/Common/EquipmentSuitItem") as GameObject;
            gob = Utils.DuplicateGOB(gob, UIRoot.transform);
            gob.transform.localScale = UnityEngine.Vector3.one;
            gob.transform.localPosition = UnityEngine.Vector3.zero;
            gob.SetActive(true);
            AssetManager.Instance.UnLoadAsset("Prefab/UI/Common/EquipmentSuitItem");
            suitItem = gob.GetComponent<EquipmentSuitItem>();

            if (inventoryItemData != null)
            {
                suitItem.SetData(inventoryItemData.uid, bagType, suitGroupId, inventoryItemData);
            }
            else
            {
                suitItem.SetData(PlayerData.inst.uid, bagType, suitGroupId, null);
            }

            if (Current.IsFull(suitItem.gameObject, focus.localPosition))
            {
                NextContainer();
            }
            Current.AddChild(suitItem.gameObject);

            var scale = gob.transform.localScale;

            scale.x = scale.y = 0.68f;
            scale.z = 1.0f;

            gob.transform.localScale = scale;
        }
    }

    /// <summary>
    /// Past the end of the array this re-activates the last container.
    /// </summary>
    private void NextContainer()
    {
        _index++;

        NGUITools.SetActive(Current.gameObject, true);
    }

    private void AddEnhand()
    {

    }

    private void SetPosition()
    {

    }
}


/// <summary>
/// Section view for equipment scrolls. SetData resolves the bag and the scroll config, and every
/// other method reads that config, so SetData must run first.
/// </summary>
public class ItemTipScrollInfo : MonoBehaviour
{
    private long _itemId;

    public EquipmentComponent equipComponent;
    public EquipmentScrollComponent scrollEquipment;

    private ConfigEquipmentScrollInfo scrollInfo;

    public UILabel desc;

    public UITable table;

    /// <summary>
    /// Defaults to the dragon-knight bag; SetData changes it only for equipment_scroll, so other
    /// types keep whatever value is already set.
    /// </summary>
    private BagType bagType = BagType.DragonKnight;
    public void SetData(long itemId)
    {
        _itemId = itemId;

        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(_itemId);

        if (item != null)
        {
            if (item.Type == ItemBag.ItemType.equipment_scroll)
            {
                bagType = BagType.Hero;
            }

            desc.text = item.LocDescription;
        }

        // Looked up with the current bagType even when the item has no entry.
        scrollInfo = ConfigManager.inst.GetEquipmentScroll(bagType).GetDataByItemID(_itemId);

        this.DrawEquipment();
        this.DrawScroll();
        this.table.Reposition();
    }

    /// <summary>
    /// Benefits of the scroll's equipment at enhance level 0.
    /// </summary>
    public Benefits GetBenefit()
    {
        var config = ConfigManager.inst.GetEquipmentProperty(bagType).GetDataByEquipIDAndEnhanceLevel(scrollInfo.equipmenID, 0);

        var benefits = config.benefits;

        return benefits;
    }

    /// <summary>
    /// Counts gem slots from the start of the condition list while they need no level, stopping at
    /// the first that does. Example: required levels 0, 0, 5, 0 give 2 open slots and true; 3, 0
    /// gives 0 and false. A missing equipment config also gives false.
    /// </summary>
    public bool HadGemSlots()
    {
        ConfigEquipmentMainInfo ci = ConfigManager.inst.GetEquipmentMain(bagType).GetData(scrollInfo.equipmenID);
        var openSlots = 0;

        if (ci != null)
        {
            var conditions = ci.GemSlotConditions.ConditionList;

            for (int i = 0; i < conditions.Count; i++)
            {
                if (conditions[i].requiredLv <= 0)
                {
                    openSlots += 1;
                }
                else
                {
                    break;
                }
            }
        }

        return openSlots > 0;
    }

    public ConfigEquipmentScrollInfo GetScrollInfo()
    {
        return scrollInfo;
    }

    /// <summary>
    /// Returns the suit group of the scroll's equipment, or 0 when the config is missing or has
    /// none.
    /// </summary>
    public long GetEquipSuitID()
    {
        var equipmentInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(scrollInfo.equipmenID);

        if (equipmentInfo != null && equipmentInfo.suitGroup != 0)
        {
            return equipmentInfo.suitGroup;
        }

        return 0;
    }

    /// <summary>
    /// Shows the equipment the scroll makes, using the enhance level and item id of the player's
    /// own copy when one is found, else 0 for both.
    /// </summary>
    private void DrawEquipment()
    {
        InventoryItemData item = DBManager.inst.GetInventory(bagType).GetMyItemByInternalID(this.scrollInfo.equipmenID);
        EquipmentComponentData equipmentComponentData = new EquipmentComponentData(scrollInfo.equipmenID, (item != null) ? item.enhanced : 0L, bagType, (item != null) ? item.itemId : 0L);
        this.equipComponent.FeedData(equipmentComponentData);
    }

    private void DrawScroll()
    {
        EquipmentScrollComponetData equipmentScrollComponetData = new EquipmentScrollComponetData(this.scrollInfo, bagType);
        this.scrollEquipment.FeedData(equipmentScrollComponetData);
    }
}
