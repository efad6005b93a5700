/*
 * Runs the alliance celebration dialog: it shows the alliance's weekly prestige and crystal totals
 * against their configured caps, shows either the summoned hero with its display rewards or an
 * empty-state panel, and hosts the condition and progress sub-views. OnShow fills all of these and
 * then subscribes to alliance and user-celebration data changes. OnHide hides both sub-views,
 * returns the reward slots to the pool and removes the subscriptions. Both change handlers rerun
 * UpdateUI, which also reshows the progress view, and alliance changes refresh the currency labels
 * as well. Reward slots are pooled prefab instances under the grid, tracked by reward id in
 * _itemDict.
 */
using System.Collections.Generic;
using UnityEngine;
using DB;
using UI;
using UnityEngine.UI;
using I2.Loc;

public class ValhallaAllianceCelebrationDlg : Dialog
{
    [SerializeField]
    UITexture _textureSacrificePrestige;
    [SerializeField]
    UILabel _labelSacrificePrestigeDetail;
    [SerializeField]
    UITexture _textureSacrificeCrystal;
    [SerializeField]
    UILabel _labelSacrificeCrystalDetail;
    [SerializeField]
    GameObject _objValhalla;
    [SerializeField]
    GameObject _objNoValhalla;
    [SerializeField]
    UITexture _textureSummonedHero;
    [SerializeField]
    UILabel _labelSummonedHero;

    [SerializeField]
    UIScrollView _scrollView;
    [SerializeField]
    UIGrid _grid;
    [SerializeField]
    GameObject _itemPrefab;

    [SerializeField]
    ValhallaCelebrationConditionView _conditionView;
    [SerializeField]
    ValhallaCelebrationProgressView _progressView;

    /// <summary>
    /// Reward slots currently shown, keyed by reward id; ClearData empties it and hands every
    /// slot's object back to _itemPool.
    /// </summary>
    Dictionary<long, ValhallaCelebrationRewardSlot> _itemDict = new Dictionary<long, ValhallaCelebrationRewardSlot>();
    GameObjectPool _itemPool = new GameObjectPool();

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);
        _conditionView.Show();
        UpdateUI();
        UpdateCurrencyDetail();
        // Handlers are added only after the first full build, and OnHide removes them, so each
        // show holds one subscription.
        AddEventHandler();
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
        _conditionView.Hide();
        _progressView.Hide();
        ClearData();
        RemoveEventHandler();
    }

    public void OnValhallaSummonClick()
    {
        // Only R4 alliance members may open the summon popup; everyone else gets a toast instead.
        if (PlayerData.inst.isAllianceR4Member)
        {
            UIManager.inst.OpenPopup("Valhalla/ValhallaAllianceSummonPopup", null);
        }
        else
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_summon_level_too_low"), null, 3f, true);
        }
    }

    public void OnValhallaCelebrationRankClick()
    {
        ValhallaPayload.Instance.OpenValhallaFunction("Valhalla/ValhallaAllianceCelebrationRankPopup", null);
    }

    void AddEventHandler()
    {
        DBManager.inst.DB_Alliance.onDataChanged += OnAllianceDataChanged;
        DBManager.inst.DB_UserAllianceCelebration.onDataChanged += OnUserAllianceCelebrationDataChanged;
    }

    void RemoveEventHandler()
    {
        DBManager.inst.DB_Alliance.onDataChanged -= OnAllianceDataChanged;
        DBManager.inst.DB_UserAllianceCelebration.onDataChanged -= OnUserAllianceCelebrationDataChanged;
    }

    void OnAllianceDataChanged(long allianceId)
    {
        // Changes for other alliances are ignored; only the player's own alliance refreshes the
        // panels and the weekly totals.
        if (allianceId == PlayerData.inst.allianceId)
        {
            UpdateUI();
            UpdateCurrencyDetail();
        }
    }

    void OnUserAllianceCelebrationDataChanged(UserAllianceCelebrationData celebrationData)
    {
        // Unlike the alliance handler, this refreshes on every celebration record change without
        // checking whose record it is, and it leaves the currency labels as they are.
        UpdateUI();
    }

    void ClearData()
    {
        // Each slot is deactivated before release, so pooled objects stay hidden until
        // GenerateSlot activates them again.
        foreach (var pair in _itemDict)
        {
            GameObject go = pair.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    void Reposition()
    {
        // Setting repositionNow lays out the slots added this frame at once, and resetting the
        // scroll view returns the list to its start.
        _grid.repositionNow = true;
        _grid.Reposition();
        _scrollView.ResetPosition();
    }

    ValhallaCelebrationRewardSlot GenerateSlot()
    {
        // The pool is initialised with the prefab and the grid as parent on every call, before a
        // slot is added under the grid.
        _itemPool.Initialize(_itemPrefab, _grid.gameObject);
        var go = _itemPool.AddChild(_grid.gameObject);
        go.SetActive(true);
        var item = go.GetComponent<ValhallaCelebrationRewardSlot>();
        return item;
    }

    void UpdateCurrencyDetail()
    {
        BuilderFactory.Instance.HandyBuild(_textureSacrificePrestige, ValhallaPayload.Instance.SacrificePrestigeImagePath, null, true, true, string.Empty);
        BuilderFactory.Instance.HandyBuild(_textureSacrificeCrystal, ValhallaPayload.Instance.SacrificeCrystalImagePath, null, true, true, string.Empty);

        // Without alliance data, both weekly totals fall back to 0.
        long weeklyPrestige = PlayerData.inst.allianceData != null ? PlayerData.inst.allianceData.weeklyPrestige : 0L;
        long weeklySacrificeCrystal = PlayerData.inst.allianceData != null ? PlayerData.inst.allianceData.weeklySacrificeCrystal : 0L;
        GameConfigInfo dataSacrificePrestigeMax = ConfigManager.inst.DB_GameConfig.GetData("alliance_celebration_prestige_max");
        // The labels read weekly/cap. For example, 1200 prestige against a configured cap of 5000
        // shows 1200/5000. With no config row the cap shows as 0, giving 1200/0.
        if (dataSacrificePrestigeMax != null)
        {
            _labelSacrificePrestigeDetail.text = string.Format("{0}/{1}", weeklyPrestige, dataSacrificePrestigeMax.ValueLong);
        }
        else
        {
            _labelSacrificePrestigeDetail.text = string.Format("{0}/{1}", weeklyPrestige, 0);
        }

        GameConfigInfo dataSacrificeCrystalMax = ConfigManager.inst.DB_GameConfig.GetData("alliance_celebration_sacrifice_crystal_max");
        if (dataSacrificeCrystalMax != null)
        {
            _labelSacrificeCrystalDetail.text = string.Format("{0}/{1}", weeklySacrificeCrystal, dataSacrificeCrystalMax.ValueLong);
        }
        else
        {
            _labelSacrificeCrystalDetail.text = string.Format("{0}/{1}", weeklySacrificeCrystal, 0);
        }
    }

    void UpdateUI()
    {
        // Both panels are switched off first, so exactly one of them ends up active.
        NGUITools.SetActive(_objValhalla, false);
        NGUITools.SetActive(_objNoValhalla, false);

        var celebrationData = PlayerData.inst.allianceData;
        // A positive servantId on the alliance selects the summoned-hero panel. Null alliance data
        // or a servantId of 0 or less shows the empty panel.
        if (celebrationData != null && celebrationData.servantId > 0)
        {
            NGUITools.SetActive(_objValhalla, true);
            ValhallaAllianceCelebrationMainInfo mainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get(celebrationData.servantId);
            // With no config row for the servant, the image and name keep whatever they last
            // showed, and ShowSummonedReward then finds no rewards to list.
            if (mainInfo != null)
            {
                BuilderFactory.Instance.HandyBuild(_textureSummonedHero, mainInfo.ImagePath, null, true, true, string.Empty);
                _labelSummonedHero.text = mainInfo.LocName;
            }
            ShowSummonedReward();
        }
        else
        {
            NGUITools.SetActive(_objNoValhalla, true);
        }
        // The progress view is reshown on every refresh, whichever panel is active; its Show
        // clears and rebuilds its own slots.
        _progressView.Show();
    }

    void ShowSummonedReward()
    {
        // Old slots are released first; without this, Add would meet reward ids that are already
        // in _itemDict.
        ClearData();
        var celebrationData = PlayerData.inst.allianceData;
        if (celebrationData != null && celebrationData.servantId > 0)
        {
            ValhallaAllianceCelebrationMainInfo mainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get(celebrationData.servantId);
            if (mainInfo != null)
            {
                var list = mainInfo.DisplayRewardList;
                foreach (var info in list)
                {
                    var item = GenerateSlot();
                    item.SetData(info.rewardId, info.rewardValue);
                    // Reward ids must be unique within DisplayRewardList, because Dictionary.Add
                    // throws on a repeated key.
                    _itemDict.Add(info.rewardId, item);
                }
            }
        }
        Reposition();
    }

    public void OnSacrificePrestigePress()
    {
        // Press starts the delayed prestige tip, release stops it, and a click shows the same tip
        // at once; all three anchor on the prestige texture.
        ItemTipCustomInfo.ItemTipData tipData = new ItemTipCustomInfo.ItemTipData("", Utils.XLAT("item_alliance_hero_honor_name"), Utils.XLAT("item_alliance_hero_honor_description"), ValhallaPayload.Instance.SacrificePrestigeImagePath, "Texture/Equipment/frame_equipment_5");
        Utils.DelayShowCustomTip(tipData, _textureSacrificePrestige.transform);
    }

    public void OnSacrificePrestigeRelease()
    {
        Utils.StopShowItemTip();
    }

    public void OnSacrificePrestigeClick()
    {
        ItemTipCustomInfo.ItemTipData tipData = new ItemTipCustomInfo.ItemTipData("", Utils.XLAT("item_alliance_hero_honor_name"), Utils.XLAT("item_alliance_hero_honor_description"), ValhallaPayload.Instance.SacrificePrestigeImagePath, "Texture/Equipment/frame_equipment_5");
        Utils.ShowCustomItemTip(tipData, _textureSacrificePrestige.transform);
    }

    public void OnSacrificeCrystalPress()
    {
        // Same pattern as the prestige tip, but with the crystal name, description and image.
        ItemTipCustomInfo.ItemTipData tipData = new ItemTipCustomInfo.ItemTipData("", Utils.XLAT("item_alliance_hero_hall_crystals_name"), Utils.XLAT("item_alliance_hero_hall_crystals_description"), ValhallaPayload.Instance.SacrificeCrystalImagePath, "Texture/Equipment/frame_equipment_5");
        Utils.DelayShowCustomTip(tipData, _textureSacrificeCrystal.transform);
    }

    public void OnSacrificeCrystalRelease()
    {
        Utils.StopShowItemTip();
    }

    public void OnSacrificeCrystalClick()
    {
        ItemTipCustomInfo.ItemTipData tipData = new ItemTipCustomInfo.ItemTipData("", Utils.XLAT("item_alliance_hero_hall_crystals_name"), Utils.XLAT("item_alliance_hero_hall_crystals_description"), ValhallaPayload.Instance.SacrificeCrystalImagePath, "Texture/Equipment/frame_equipment_5");
        Utils.ShowCustomItemTip(tipData, _textureSacrificeCrystal.transform);
    }
}
