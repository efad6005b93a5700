/*
 * Renders one gem stack in the enhance list and lets the player choose how many of that stack to
 * feed, using a progress-bar slider. Init reads the gem wrapper from the component data and looks
 * up the gem and item configs. It fills the icon and labels and sets the bar's range from zero to
 * the stack count. Each slider move comes back through OnValueChanged into SelectedCount, which
 * may clamp the value with reachMaxCounter and then reports it to OnSliderValueChangedHandler.
 */
using System;
using UnityEngine;


public class GemEnhanceItemSlideComponent : ComponentRenderBase
{
    /// <summary>
    /// Caller-supplied hook that returns the most items of this gem that may be chosen;
    /// SelectedCount consults it only when the count grows.
    /// </summary>
    public delegate int GetReachMaxItemCount(ConfigEquipmentGemInfo gemConfig);
    public Action<long> OnSliderValueChangedHandler;
    public GetReachMaxItemCount reachMaxCounter;

    #region Inspector
    [SerializeField] private UITexture _Icon;
    [SerializeField] private UILabel _Level;
    [SerializeField] private UILabel _GemName;
    [SerializeField] private UILabel _Exp;

    [SerializeField] private StandardProgressBar _ProgressBar;

    [SerializeField] private UILabel _MaxCount;
    #endregion

    private long _selectedCount = 0;

    private ConfigEquipmentGemInfo gemConfig = null;
    private ItemStaticInfo gemItemConfig = null;

    public long SelectedCount
    {
        get
        {
            return _selectedCount;
        }
        set
        {
            // Setting the same value does nothing, so the bar and the handler are not touched
            // again.
            if (_selectedCount == value)
                return;

            long oldValue = _selectedCount;

            _selectedCount = value;

            // Only increases are capped, so lowering the slider is never blocked; e.g. old 2, new
            // 7 and max 5 store 5, and the bar below is pushed back to 5.
            if (reachMaxCounter != null && value > oldValue)
            {
                int max = reachMaxCounter(gemConfig);
                if (value > max)
                {
                    _selectedCount = max;
                }
            }

            _ProgressBar.CurrentCount = _selectedCount;

            if (OnSliderValueChangedHandler != null)
                OnSliderValueChangedHandler(_selectedCount);
        }
    }

    public ConfigEquipmentGemInfo GemConfig
    {
        get
        {
            return gemConfig;
        }
    }

    public ItemStaticInfo GemItemConfig
    {
        get
        {
            return gemItemConfig;
        }
    }

    /// <summary>
    /// Returns the wrapper's GemCount, or 0 when data is not a GemEnhanceItemSlideComponentData.
    /// </summary>
    public long MaxCount
    {
        get
        {
            if (data is GemEnhanceItemSlideComponentData)
            {
                var gem = data as GemEnhanceItemSlideComponentData;
                return gem.gemDataWrapper.GemCount;
            }

            return 0;
        }
    }

    public override void Init()
    {
        base.Init();
        if (!(data is GemEnhanceItemSlideComponentData)) return;
        var gem = data as GemEnhanceItemSlideComponentData;
        var gemData = gem.gemDataWrapper;

        // If either config lookup fails, the labels stay unset and the bar keeps no range or
        // handler.
        gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(gemData.GemData.ConfigId);
        if (gemConfig == null)
            return;

        var itemConfig = ConfigManager.inst.DB_Items.GetItem(gemConfig.itemID);
        if (itemConfig == null)
            return;

        BuilderFactory.Instance.HandyBuild(_Icon, gemConfig.IconPath);
        _GemName.text = itemConfig.LocName;
        _Level.text = string.Format("Lv.{0}", gemConfig.level);
        _Exp.text = string.Format("Exp +{0}", gemConfig.expContain);

        _MaxCount.text = string.Format("/{0}", gemData.GemCount);

        _ProgressBar.Init(0, gemData.GemCount);
        _ProgressBar.onValueChanged = OnValueChanged;
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    void OnValueChanged(long count)
    {
        SelectedCount = count;
    }
}

public class GemEnhanceItemSlideComponentData : IComponentData
{
    public GemDataWrapper gemDataWrapper;
}
