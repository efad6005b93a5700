/*
 * Renders one experience item row with a count selector. Init shows the item image and owned
 * quantity and sets the progress bar range from 0 to that quantity. Bar changes reach
 * SelectedCount through OnValueChanged. An increase may be capped by reachMaxCounter, and
 * listeners are then told the stored count.
 */
using System;
using UnityEngine;
using DB;

public class HeroUseExpItemComponent : ComponentRenderBase
{
    /// <summary>
    /// Returns the highest count SelectedCount may reach for the given item.
    /// </summary>
    public delegate int GetReachMaxItemCount(ItemStaticInfo selectedItemInfo);

    [SerializeField]
    private UITexture          _Texture;
    [SerializeField]
    private UILabel            _ItemCountLabel;
    [SerializeField]
    private StandardProgressBar _ProcessBar;

    protected ItemStaticInfo itemInfo;

    private long _selectedCount;

    public Action<long> NotifyValueChanged;
    public GetReachMaxItemCount reachMaxCounter;

    public HeroUseExpItemComponent()
    {
    }

    public ItemStaticInfo ItemInfo
    {
        get { return itemInfo; }
    }

    public long SelectedCount
    {
        get { return _selectedCount; }
        set
        {
            // An unchanged value returns early, so listeners are not notified.
            if(_selectedCount == value)
                return;
            var oldValue = _selectedCount;
            _selectedCount = value;
            
            // Only increases are capped, and decreases pass through. For example, going from 3 to
            // 8 with a limit of 5 stores 5 and moves the bar back to 5.
            if(reachMaxCounter != null && value > oldValue){
                var reachMaxCount = reachMaxCounter(itemInfo);
                if(value > reachMaxCount){
                    _selectedCount = reachMaxCount;
                    _ProcessBar.CurrentCount = reachMaxCount;
                }
            }
            
            // Listeners receive the stored value, so after clamping 8 to 5
            // they are told 5, matching SelectedCount.
            if(NotifyValueChanged != null){
                NotifyValueChanged(_selectedCount);
            }
        }
    }

    public override void Init()
    {
        base.Init();
        var heroUseExpItemComponentData = data as HeroUseExpItemComponentData;
        if (heroUseExpItemComponentData == null)
            return;

        itemInfo = heroUseExpItemComponentData.ItemInfo;

        BuilderFactory.Instance.HandyBuild(_Texture, itemInfo.ImagePath, null);
        long ownCount = DBManager.inst.DB_Item.GetQuantity(itemInfo.internalId);
        
        _ItemCountLabel.text = ownCount.ToString();
        _ProcessBar.Init(0, ownCount);
        // Each bar change is routed through SelectedCount, so the cap applies to changes made by
        // dragging.
        _ProcessBar.onValueChanged += OnValueChanged;
    }
    
    public void OnValueChanged(long count)
    {
        SelectedCount = count;
    }

    public void EnableProgressBar(bool enable)
    {
        _ProcessBar.Enabled(enable);
    }

    public override void Dispose()
    {
        base.Dispose();
    }
}
