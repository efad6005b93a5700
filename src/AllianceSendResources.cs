/*
 * Popup for sending food, wood, ore and silver to an ally. Each resource has a label, a slider and
 * a text input, indexed 0 to 3 in that order. Every change from a slider, an input, a plus or
 * minus click, or the initial setup goes through SetResourceAmount. That method clamps the amount
 * to the free load, the player's stock and zero, writes it back to all three controls, and
 * refreshes load, tax and travel time through UpdateUI. Input and button handlers remove the
 * slider listener around that write-back and then re-add the stored callback. Sending checks the
 * destination's K coordinate, starts a trade and closes the popup when the trade call answers.
 */
using System;
using System.Collections;
using UnityEngine;

public class AllianceSendResources : UI.Popup
{
    /// <summary>
    /// Supplied by whoever opens the popup. OnShow reads it back with an as-cast, and every later
    /// calculation uses its fields.
    /// </summary>
    public class Parameter : UI.Popup.PopupParameter
    {
        public long Uid;            // 要接受資源的盟友uid
        public double TaxPercent;   // 交易稅
        public long MaxResourceLoad;// 最大資源量
        public Coordinate TargetLocation; // 目的地
    }
    // ------------------
    const int RESOURCE_COUNT = 4;
    /// <summary>
    /// These serialized arrays, like m_Amounts and m_Weights, are indexed by the integer value of
    /// ResourceType. The code pairs index 0 with food, 1 with wood, 2 with ore and 3 with silver.
    /// </summary>
    [SerializeField]
    Transform[] m_ResourcesContainer;   // 資源容器
    [SerializeField]
    UILabel[] m_Resources;          // 文本
    [SerializeField]
    Transform[] m_SlidersContainer;     // 滑條的容器
    [SerializeField]
    UISlider[] m_Sliders;           // 滑條
    [SerializeField]
    UIInput[] m_Inputs;           // 選擇的資源
    [SerializeField]
    UILabel m_SendTime;         // 送出的時間
    [SerializeField]
    UILabel m_TaxRatePercent;   // 交易稅 . 百分比
    [SerializeField]
    UILabel m_TaxRateAmount;    // 交易稅 . 資源總額
    [SerializeField]
    UILabel m_ResourcesLoad;    // 負載量


    [SerializeField]
    UIButton m_SendButton;  // 送出按鈕

    Parameter m_Parameter;

    // 存放選擇要送出的資源
    long[] m_Amounts = new long[RESOURCE_COUNT];
    // 存放每個資源的權重
    double[] m_Weights = new double[RESOURCE_COUNT];
    // 存放每個Slider對應的事件
    EventDelegate.Callback[] m_Callbacks = new EventDelegate.Callback[RESOURCE_COUNT];

    // ------------------
    public override void OnShow(UI.UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        m_Parameter = orgParam as Parameter;

        // The target city level falls back to 1 when the city is not in the local database. With
        // the default thresholds, food and wood (0) then stay visible while ore (10) and silver
        // (15) are hidden.
        DB.CityData cityData = DB.DBManager.inst.DB_City.GetByUid(m_Parameter.Uid);
        long cityLevel = 1;
        if (cityData != null)
            cityLevel = cityData.level;

        // 資源歸0
        for (int i = 0; i < RESOURCE_COUNT; ++i)
            m_Amounts[i] = 0;

        // 去資料表找那些列不需要顯示的.. 要見笑...
        int foodUnlockLevel = 0;
        // These defaults apply only when the matching config key is missing.
        int woodUnlockLevel = 0;
        int oreUnlockLevel = 10;
        int silverUnlockLevel = 15;
        GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("stronghold_level_unlock_food");
        if (data != null) foodUnlockLevel = data.ValueInt;

        data = ConfigManager.inst.DB_GameConfig.GetData("stronghold_level_unlock_wood");
        if (data != null) woodUnlockLevel = data.ValueInt;

        data = ConfigManager.inst.DB_GameConfig.GetData("stronghold_level_unlock_ore");
        if (data != null) oreUnlockLevel = data.ValueInt;

        data = ConfigManager.inst.DB_GameConfig.GetData("stronghold_level_unlock_silver");
        if (data != null) silverUnlockLevel = data.ValueInt;

        // 負載的權重
        data = ConfigManager.inst.DB_GameConfig.GetData("food_load");
        // A weight is the load cost per resource unit, so load = amount × weight. A weight that
        // config does not set keeps whatever the array already holds, which is 0 on the first
        // show.
        if (data != null) m_Weights[0] = data.Value;

        data = ConfigManager.inst.DB_GameConfig.GetData("wood_load");
        if (data != null) m_Weights[1] = data.Value;

        data = ConfigManager.inst.DB_GameConfig.GetData("ore_load");
        if (data != null) m_Weights[2] = data.Value;

        data = ConfigManager.inst.DB_GameConfig.GetData("silver_load");
        if (data != null) m_Weights[3] = data.Value;

        // 自己或盟友的主堡等級低於 解除顯示要求, 則 隱藏資源...
        m_ResourcesContainer[0].gameObject.SetActive(PlayerData.inst.CityData.mStronghold.mLevel >= foodUnlockLevel && cityLevel >= foodUnlockLevel);
        m_ResourcesContainer[1].gameObject.SetActive(PlayerData.inst.CityData.mStronghold.mLevel >= woodUnlockLevel && cityLevel >= woodUnlockLevel);
        m_ResourcesContainer[2].gameObject.SetActive(PlayerData.inst.CityData.mStronghold.mLevel >= oreUnlockLevel && cityLevel >= oreUnlockLevel);
        m_ResourcesContainer[3].gameObject.SetActive(PlayerData.inst.CityData.mStronghold.mLevel >= silverUnlockLevel && cityLevel >= silverUnlockLevel);

        // 自己或盟友的主堡等級低於 解除顯示要求, 則 隱藏滑條...
        m_SlidersContainer[0].gameObject.SetActive(PlayerData.inst.CityData.mStronghold.mLevel >= foodUnlockLevel && cityLevel >= foodUnlockLevel);
        m_SlidersContainer[1].gameObject.SetActive(PlayerData.inst.CityData.mStronghold.mLevel >= woodUnlockLevel && cityLevel >= woodUnlockLevel);
        m_SlidersContainer[2].gameObject.SetActive(PlayerData.inst.CityData.mStronghold.mLevel >= oreUnlockLevel && cityLevel >= oreUnlockLevel);
        m_SlidersContainer[3].gameObject.SetActive(PlayerData.inst.CityData.mStronghold.mLevel >= silverUnlockLevel && cityLevel >= silverUnlockLevel);

        // Kept so the slider handler can be re-added after onChange.Clear() in the input and
        // button handlers.
        m_Callbacks[0] = new EventDelegate.Callback(OnFoodSliderChanged);
        m_Callbacks[1] = new EventDelegate.Callback(OnWoodSliderChanged);
        m_Callbacks[2] = new EventDelegate.Callback(OnOreSliderChanged);
        m_Callbacks[3] = new EventDelegate.Callback(OnSilverSliderChanged);

        // Pushes the zero amounts through the normal path, so labels, sliders, inputs and totals
        // start out consistent.
        for (int i = 0; i < RESOURCE_COUNT; ++i)
        {
            SetResourceAmount((DB.CityResourceInfo.ResourceType)i, m_Amounts[i]);
        }

    }

    // 按下關閉視窗
    public void OnClosePressed()
    {
        UI.UIManager.inst.ClosePopup(ID);
    }

    // 按鈕是否可以被按
    void Update()
    {
        // Polled every frame, so the send button follows CanTrade without each handler having to
        // update it.
        m_SendButton.isEnabled = CanTrade();
    }

    // 檢查是否有一個資源可以送出
    bool CanTrade()
    {
        for (int i = 0; i < RESOURCE_COUNT; ++i)
            if (m_Amounts[i] != 0) return true;
        return false;
    }

    // 更新所有文本
    void UpdateUI()
    {
        // Recomputes the totals from scratch on each call, truncating each product to long per
        // resource. Food 1000 at weight 1 with tax 0.05 adds 1000 load and 50 tax. An amount of 33
        // at tax 0.05 adds 1 tax, not 1.65.
        long totalLoad = 0;
        long totalTax = 0;

        for (int i = 0; i < RESOURCE_COUNT; ++i)
        {
            totalLoad += (long)(m_Amounts[i] * m_Weights[i]);
            totalTax += (long)(m_Amounts[i] * m_Parameter.TaxPercent);
        }

        // TaxPercent is a fraction, so 0.05 is shown as 5%.
        m_TaxRatePercent.text = I2.Loc.ScriptLocalization.Get("alliance_trade_uppercase_tax", true) + " " + (m_Parameter.TaxPercent * 100).ToString() + "%:";
        m_TaxRateAmount.text = Utils.FormatThousands(totalTax.ToString());
        m_ResourcesLoad.text = string.Format("{0}/{1}", Utils.FormatThousands(totalLoad.ToString()), Utils.FormatThousands(m_Parameter.MaxResourceLoad.ToString()));

        // Travel time depends only on the two locations, not on the chosen amounts.
        m_SendTime.text = Utils.FormatTime(DB.MarchData.CalcTradeTime(PlayerData.inst.CityData.Location, m_Parameter.TargetLocation), false, false, true);
    }

    // 計算剩下的容量
    long GetLeftLoad(DB.CityResourceInfo.ResourceType resourceType)
    {
        // The free load for one resource is the maximum minus what the other three already use.
        // Max 10000 with wood 2000 at weight 2 leaves 6000 for food. The resource's own amount is
        // left out so it can be chosen again from scratch.
        long load = 0;

        for (int i = 0; i < RESOURCE_COUNT; ++i)
            if (i != ((int)resourceType))
                load += (long)(m_Amounts[i] * m_Weights[i]);

        return m_Parameter.MaxResourceLoad - load;
    }
    // ---- 事件 ----
    void OnSliderChanged(DB.CityResourceInfo.ResourceType resourceType)
    {
        // The slider value is a share of the whole max load, converted to units of this resource
        // and rounded: 0.25 × 10000 / weight 2 = 1250. SetResourceAmount then clamps the result
        // and moves the slider to the clamped share.
        int res = ((int)resourceType);
        long maxValue = m_Parameter.MaxResourceLoad;
        long result = (long)Math.Round((m_Sliders[res].value * maxValue) / m_Weights[((int)resourceType)]);
        SetResourceAmount(resourceType, result);
    }
    // --
    void OnInputChanged(DB.CityResourceInfo.ResourceType resourceType)
    {
        // Text that does not parse as a long leaves input at 0, so the amount becomes 0.
        int res = ((int)resourceType);
        long input = 0;
        long.TryParse(m_Inputs[res].value, out input);

        // Removing the listener stops the slider write-back inside SetResourceAmount from running
        // OnSliderChanged. That handler would recompute the typed amount from the rounded float
        // share. Clear() drops every onChange listener, and only the stored callback is re-added.
        m_Sliders[res].onChange.Clear();
        SetResourceAmount(resourceType, input);
        m_Sliders[res].onChange.Add(new EventDelegate(m_Callbacks[res]));
    }

    // --
    void SetResourceAmount(DB.CityResourceInfo.ResourceType resourceType, long newValue)
    {
        long maxLoad = m_Parameter.MaxResourceLoad;
        long leftLoad = GetLeftLoad(resourceType);
        long currentResource = (long)PlayerData.inst.playerCityData.resources.GetCurrentResource(resourceType);

        int res = ((int)resourceType);
        // The amount is clamped to the smallest of the request, the free load divided by the
        // weight (truncated) and the current stock, then raised to at least 0. A request of 5000
        // with 6000 free at weight 2 caps at 3000, and a stock of 2500 then gives 2500. A request
        // of -1 gives 0.
        m_Amounts[res] = newValue;
        // 限制該資源的最大值
        m_Amounts[res] = Math.Max(0, Math.Min(Math.Min(m_Amounts[res], (long)(leftLoad / m_Weights[res])), currentResource));

        m_Resources[res].text = string.Format("{0}/{1}", Utils.FormatThousands(m_Amounts[res].ToString()), Utils.FormatThousands(currentResource.ToString()));
        // The slider shows this resource's share of the max load: 2500 × 2 / 10000 = 0.5.
        m_Sliders[res].value = (float)(m_Amounts[res] * m_Weights[res]) / maxLoad;
        m_Inputs[res].value = m_Amounts[res].ToString();

        // When the player has none of this resource, the button state is refreshed at once rather
        // than on the next Update.
        if (currentResource == 0)
            m_SendButton.isEnabled = CanTrade();

        // 更新時間與負載
        UpdateUI();
    }
    /// <summary>
    /// Returns the free load for this resource as a fraction of the max load. The increase
    /// long-press passes it to the proxy.
    /// </summary>
    float GetLeftValue(DB.CityResourceInfo.ResourceType resourceType)
    {
        long maxLoad = m_Parameter.MaxResourceLoad;
        long leftLoad = GetLeftLoad(resourceType);
        long currentResource = (long)PlayerData.inst.playerCityData.resources.GetCurrentResource(resourceType);

        float leftPer = (leftLoad / (float)maxLoad);
        return leftPer;
    }

    // ------------------------------------------------
    public void OnFoodSliderChanged() { OnSliderChanged(DB.CityResourceInfo.ResourceType.FOOD); }
    public void OnWoodSliderChanged() { OnSliderChanged(DB.CityResourceInfo.ResourceType.WOOD); }
    public void OnOreSliderChanged() { OnSliderChanged(DB.CityResourceInfo.ResourceType.ORE); }
    public void OnSilverSliderChanged() { OnSliderChanged(DB.CityResourceInfo.ResourceType.SILVER); }

    /// <summary>
    /// Input handlers wired from the UI, one per resource, each forwarding its ResourceType.
    /// </summary>
    public void FoodInputChanged() { OnInputChanged(DB.CityResourceInfo.ResourceType.FOOD); }
    public void WoodInputChanged() { OnInputChanged(DB.CityResourceInfo.ResourceType.WOOD); }
    public void OreInputChanged() { OnInputChanged(DB.CityResourceInfo.ResourceType.ORE); }
    public void SilverInputChanged() { OnInputChanged(DB.CityResourceInfo.ResourceType.SILVER); }

    // 按下減號按鈕
    void OnDecButtonClick(DB.CityResourceInfo.ResourceType resourceType)
    {
        // Steps down by one unit. At 0 the request becomes -1, which the clamp returns to 0.
        // Listener removal works as in OnInputChanged.
        int res = ((int)resourceType);
        m_Sliders[res].onChange.Clear();
        SetResourceAmount(resourceType, m_Amounts[res] - 1);
        m_Sliders[res].onChange.Add(new EventDelegate(m_Callbacks[res]));
    }
    // 按下加法按鈕
    void OnIncButtonClick(DB.CityResourceInfo.ResourceType resourceType)
    {
        // Steps up by one unit. The clamp holds the amount at the free-load and stock limits.
        int res = ((int)resourceType);
        m_Sliders[res].onChange.Clear();
        SetResourceAmount(resourceType, m_Amounts[res] + 1);
        m_Sliders[res].onChange.Add(new EventDelegate(m_Callbacks[res]));
    }

    // 按下+的按鈕，資幻長按
    void OnIncButtonDown(DB.CityResourceInfo.ResourceType resourceType)
    {
        // A long press hands this resource's slider to the proxy, with the max load and weight
        // both cast to int, so a weight of 1.5 is passed as 1. The increase call also passes the
        // free share from GetLeftValue, while the decrease call passes none.
        int res = ((int)resourceType);
        proxy.Slider = m_Sliders[res];
        proxy.MaxSize = (int)m_Parameter.MaxResourceLoad;
        proxy.BaseValue = (int)m_Weights[res];
        proxy.Play(1, GetLeftValue(resourceType));
    }
    // 按下-的按鈕，資幻長按
    void OnDecButtonDown(DB.CityResourceInfo.ResourceType resourceType)
    {
        int res = ((int)resourceType);
        proxy.Slider = m_Sliders[res];
        proxy.MaxSize = (int)m_Parameter.MaxResourceLoad;
        proxy.BaseValue = (int)m_Weights[res];
        proxy.Play(-1);
    }
    // 放開資幻長按
    void OnDecButtonUp()
    {
        // Releasing any plus or minus button stops the proxy, whichever resource it is driving.
        proxy.Stop();
    }
    //-----------------------------------------
    ProgressBarTweenProxy proxy = new ProgressBarTweenProxy();     // 數字長按的代理者
    // 糧食的減號按下
    public void OnFoodDescBtnDown() { OnDecButtonDown(DB.CityResourceInfo.ResourceType.FOOD); }
    // 木柴的減號按下
    public void OnWoodDescBtnDown() { OnDecButtonDown(DB.CityResourceInfo.ResourceType.WOOD); }
    // 礦石的減號按下
    public void OnOreDescBtnDown() { OnDecButtonDown(DB.CityResourceInfo.ResourceType.ORE); }
    // 銀礦的減號按下
    public void OnSilverDescBtnDown() { OnDecButtonDown(DB.CityResourceInfo.ResourceType.SILVER); }
    // 糧食的加號按下
    public void OnFoodIncBtnDown() { OnIncButtonDown(DB.CityResourceInfo.ResourceType.FOOD); }
    // 木柴的加號按下
    public void OnWoodIncBtnDown() { OnIncButtonDown(DB.CityResourceInfo.ResourceType.WOOD); }
    // 礦石的加號按下
    public void OnOreIncBtnDown() { OnIncButtonDown(DB.CityResourceInfo.ResourceType.ORE); }
    // 銀礦的加號按下
    public void OnSilverIncBtnDown() { OnIncButtonDown(DB.CityResourceInfo.ResourceType.SILVER); }

    // 上面傳遞下來的放開事件
    public void OnBtnUp() { OnDecButtonUp(); }
    //-----------------------------------------
    // 糧食的減號按下
    public void OnFoodDecBtn() { OnDecButtonClick(DB.CityResourceInfo.ResourceType.FOOD); }
    // 糧食的加號按下
    public void OnFoodIncBtn() { OnIncButtonClick(DB.CityResourceInfo.ResourceType.FOOD); }
    // 木柴的減號按下
    public void OnWoodDecBtn() { OnDecButtonClick(DB.CityResourceInfo.ResourceType.WOOD); }
    // 木柴的加號按下
    public void OnWoodIncBtn() { OnIncButtonClick(DB.CityResourceInfo.ResourceType.WOOD); }
    // 礦石的減號按下
    public void OnOreDecBtn() { OnDecButtonClick(DB.CityResourceInfo.ResourceType.ORE); }
    // 礦石的加號按下
    public void OnOreIncBtn() { OnIncButtonClick(DB.CityResourceInfo.ResourceType.ORE); }
    // 銀礦的減號按下
    public void OnSilverDecBtn() { OnDecButtonClick(DB.CityResourceInfo.ResourceType.SILVER); }
    // 銀礦的加號按下
    public void OnSilverIncBtn() { OnIncButtonClick(DB.CityResourceInfo.ResourceType.SILVER); }
    //-----------------------------------------

    // 按下送出按鈕
    public void OnSendBtnPressed()
    {
        // 要送去給盟友的座標位置與自己的不一樣，這個延遲有點大要注意
        Coordinate K = PlayerData.inst.playerCityData.cityLocation;
        // When the destination's K differs from the player's city, the popup closes and a
        // confirmation blocker shows the exception text instead. No trade is started.
        if (K.K != m_Parameter.TargetLocation.K)
        {

            OnClosePressed();
            UI.UIManager.inst.ShowSystemBlocker("CommonBlocker", new CommonBlocker.Parameter()
            {
                type = CommonBlocker.CommonBlockerType.confirmation,
                displayType = CommonBlocker.TypeOfDisplay.TYPE_CONFIRMATION_BOTH,
                title = Utils.XLAT("exception_title"),
                buttonEventText = Utils.XLAT("exception_button"),
                descriptionText = I2.Loc.ScriptLocalization.Get("exception_1200200", true),
                buttonEvent = null
            });

            return;
        }

        // Keys follow the index order used throughout: 0 food, 1 wood, 2 ore, 3 silver.
        Hashtable resourceInfo = new Hashtable();
        resourceInfo["food"] = m_Amounts[0];
        resourceInfo["wood"] = m_Amounts[1];
        resourceInfo["ore"] = m_Amounts[2];
        resourceInfo["silver"] = m_Amounts[3];
        // HelpCallback closes the popup when the trade call answers.
        GameEngine.Instance.marchSystem.StartTrade(m_Parameter.Uid, resourceInfo, HelpCallback);
    }

    /// <summary>
    /// Closes the popup whether ret is true or false, and data is not read.
    /// </summary>
    void HelpCallback(bool ret, object data)
    {
        OnClosePressed();
    }
}
