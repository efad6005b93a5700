/*
 * One selectable reward tile in the altar summon choice list. Init turns the tile's reward id into
 * an item through the reward config, then fills in the name, quality colour, count and icon.
 * Selection changes through the Selected setter. The setter asks the owner through
 * CheckReachedMaxFunc whether the limit is reached and tells it about changes through
 * OnItemCheckChanged.
 */
using System;
using UnityEngine;

public class AltarSummonChooseItemComponent : ComponentRenderBase
{
    [SerializeField] private GameObject _selectedGo;
    [SerializeField] private UILabel _itemName;
    [SerializeField] private UILabel _itemCount;
    [SerializeField] private UITexture _itemIcon;

    public Action OnItemCheckChanged;
    public CheckReachedMax CheckReachedMaxFunc;
    public delegate bool CheckReachedMax();

    private long rewardItemId = 0;
    public long RewardItemId
    {
        get { return rewardItemId; }
    }
    private bool selected = false;
    public bool Selected
    {
        get 
        { 
            return selected; 
        }
        set
        {
            // Setting the value the tile already has does nothing and raises no
            // OnItemCheckChanged.
            if(selected == value)
                return;
            
            // Only turning a tile on is blocked at the limit, so turning one off always goes
            // through. With no CheckReachedMaxFunc assigned, any selection is accepted.
            if(CheckReachedMaxFunc != null && CheckReachedMaxFunc() && value == true)
                return;
            
            selected = value;
            UpdateSelectedUI();
            if (OnItemCheckChanged != null)
                OnItemCheckChanged();
        }
    }

    private void UpdateSelectedUI()
    {
        _selectedGo.SetActive(Selected);
    }

    /// <summary>
    /// The click toggle goes through Selected, so the limit check and the change callback both
    /// apply.
    /// </summary>
    public void OnItemChecked()
    {
        Selected = !Selected;
    }

    public override void Init()
    {
        base.Init();
        var managedData = data as AltarSummonChooseItemComponentData;
        // Each lookup below returns early when nothing is found, leaving the labels and icon as
        // they were.
        if (managedData == null)
        {
            return;
        }
        rewardItemId = managedData.altarSummonRewardId;
        var rewardItemData = ConfigManager.inst.DB_ConfigAltarSummonRewardMain.GetData(rewardItemId);
        if (rewardItemData == null)
        {
            return;
        }
        long itemId = rewardItemData.itemId;
        int itemCount = rewardItemData.itemCount;
        var itemData = ConfigManager.inst.DB_Items.GetItem(itemId);
        if (itemData == null)
        {
            return;
        }
        _itemName.text = itemData.LocName;
        EquipmentManager.Instance.ConfigQualityLabelWithColor(_itemName, itemData.Quality);

        _itemCount.text = itemCount.ToString();
        BuilderFactory.Instance.HandyBuild(_itemIcon, itemData.ImagePath, null, true);

        // Requires an ItemIconRenderer among the children, separate from the icon texture built
        // above.
        var itemIcon = gameObject.GetComponentInChildren<ItemIconRenderer>();
        itemIcon.SetData(itemData.internalId, string.Empty, true, 0);
        if (itemData.Type == ItemBag.ItemType.parliament_hero_card || itemData.Type == ItemBag.ItemType.parliament_hero_card_chip)
        {
            // 议会相关物品图标默认是1， 召唤奖励界面使用0.85比例
            _itemIcon.gameObject.transform.localScale = new Vector3(0.85f, 0.85f, 1.0f);
        }
        // Brings the highlight in line with any selection that was set before the data arrived.
        UpdateSelectedUI();
    }

    public override void Dispose()
    {
        base.Dispose();
    }
}
