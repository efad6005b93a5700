/*
 * Runs the hero council building in the city, which adds recruit, roster and council buttons to
 * the touch circle and shows at most one of three badge objects. InitBuilding subscribes to
 * selection and to legend card, legend temple and city data changes. Each data handler first
 * filters to the current player or city, then calls ShowBuildingTipInfo. The unlock level config
 * is cached in _gameConfigInfo and shared by the badge refresh and the selection handler; below
 * that level no badge shows and selecting the building gives a toast. Dialogs open only after
 * their data load or server request reports success.
 */
using DB;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class BuildingControllerHeroParliament : BuildingControllerNew
{
    /// <summary>
    /// Free summon badge; ShowBuildingTipInfo keeps at most one of these three badges active at a
    /// time.
    /// </summary>
    [SerializeField] private GameObject _freeSummon;
    [SerializeField] private GameObject _canParliamentAssign;
    [SerializeField] private GameObject _canHeroInventoryAvailable;

    /// <summary>
    /// Cached unlock level entry, loaded by whichever of ShowBuildingTipInfo or OnBuildingSelected
    /// runs first, and cleared in Dispose; if the lookup returns null, the level gate is skipped
    /// and the lookup is retried on the next call.
    /// </summary>
    private GameConfigInfo _gameConfigInfo;

    /// <summary>
    /// Appends three buttons in the order recruit, roster, council, each delegate calling the
    /// matching method here, then sets the touch circle title.
    /// </summary>
    public override void AddActionButton(ref List<CityCircleBtnPara> ccbp)
    {
        CityCircleBtnPara ftlItem = new CityCircleBtnPara(AtlasType.Gui_2, "icon_hero_summmon", "id_hero_recruit", new EventDelegate(() =>
        {
            OnHeroRecruitClicked();
        }));
        ccbp.Add(ftlItem);

        ftlItem = new CityCircleBtnPara(AtlasType.Gui_2, "icon_hero_roster", "id_hero_inventory", new EventDelegate(() =>
        {
            ShowHeroInventory();
        }));
        ccbp.Add(ftlItem);

        ftlItem = new CityCircleBtnPara(AtlasType.Gui_2, "icon_hero_council", "id_hero_parliament", new EventDelegate(() =>
        {
            OnHeroParliamentClicked();
        }));
        ccbp.Add(ftlItem);

        // 修改城市名称/地名
        CityTouchCircle.Instance.Title = Utils.XLAT("hero_council_name");
    }

    public override void InitBuilding()
    {
        base.InitBuilding();
        // These handlers must mirror the removals in Dispose, or DB events would keep calling into
        // a disposed controller.
        onBuildingSelected += OnBuildingSelected;
        DBManager.inst.DB_LegendCard.onDataChanged += OnLegendCardDataChanged;
        DBManager.inst.DB_LegendTemple.onDataChanged += OnLegendTempleDataChanged;
        DBManager.inst.DB_City.onDataChanged += OnCityDataChanged;
        // Sets the badges right away instead of waiting for the first data change.
        ShowBuildingTipInfo();
    }

    public override void Dispose()
    {
        base.Dispose();
        onBuildingSelected -= OnBuildingSelected;
        DBManager.inst.DB_LegendCard.onDataChanged -= OnLegendCardDataChanged;
        DBManager.inst.DB_LegendTemple.onDataChanged -= OnLegendTempleDataChanged;
        DBManager.inst.DB_City.onDataChanged -= OnCityDataChanged;
        _gameConfigInfo = null;
    }

    public void OnHeroInventoryClicked()
    {
        // Unlike the circle's roster button, which takes the default false, this opens the roster
        // with summonable heroes listed first.
        ShowHeroInventory(true);
    }

    public void OnHeroParliamentClicked()
    {
        // On a failed load nothing opens and no message is shown.
        HeroCardUtils.LoadHeroCardData((ret, data) =>
        {
            if (ret)
            {
                UIManager.inst.OpenDlg("HeroCard/HeroParliamentDlg", null, true, true, true);
            }
        });
    }

    public void OnHeroRecruitClicked()
    {
        // Sends the request with no payload and opens the recruit dialog only when the response
        // reports success.
        MessageHub.inst.GetPortByAction("Legend:getTempleInfo").SendRequest(null, (ret, data) =>
        {
            if (ret)
            {
                UIManager.inst.OpenDlg("HeroCard/HeroRecruitDlg", null, true, true, true);
            }
        });
    }

    private void ShowHeroInventory(bool topShowSummonableHero = false)
    {
        HeroCardUtils.LoadHeroCardData((ret, data) =>
        {
            if (ret)
            {
                UIManager.inst.OpenDlg("HeroCard/HeroInventoryDlg", new HeroInventoryDlg.Parameter { topShowSummonableHero = topShowSummonableHero }, true, true, true);
            }
        });
    }

    private void OnLegendCardDataChanged(LegendCardData legendCardData)
    {
        // The card DB can raise changes for records of other players, so only the player's own
        // record refreshes the badges.
        if (legendCardData.Uid == PlayerData.inst.uid)
        {
            ShowBuildingTipInfo();
        }
    }

    private void OnLegendTempleDataChanged(LegendTempleData legendTempleData)
    {
        if (legendTempleData.Uid == PlayerData.inst.uid)
        {
            ShowBuildingTipInfo();
        }
    }

    private void OnCityDataChanged(long cityId)
    {
        if (PlayerData.inst.cityId == cityId)
        {
            ShowBuildingTipInfo();
        }
    }

    /// <summary>
    /// Badge priority runs locked, then free summon, then council assignment, then roster, then
    /// none. For example, with both a free summon and an open council seat, only _freeSummon shows.
    /// </summary>
    private void ShowBuildingTipInfo()
    {
        // 判断建筑解锁等级
        if (_gameConfigInfo == null)
        {
            _gameConfigInfo = ConfigManager.inst.DB_GameConfig.GetData("parliament_unlock_level");
        }
        // The comparison is strict: with an unlock value of 5, a level 5 stronghold is unlocked
        // and a level 4 one is locked.
        if (_gameConfigInfo != null && _gameConfigInfo.ValueInt > PlayerData.inst.CityData.mStronghold.mLevel)
        {
            NGUITools.SetActive(_freeSummon, false);
            NGUITools.SetActive(_canParliamentAssign, false);
            NGUITools.SetActive(_canHeroInventoryAvailable, false);
            return;
        }

        if (HeroCardUtils.HasFreeSummon())
        {
            NGUITools.SetActive(_freeSummon, true);
            NGUITools.SetActive(_canParliamentAssign, false);
            NGUITools.SetActive(_canHeroInventoryAvailable, false);
            return;
        }
        else if (HeroCardUtils.HasParliamentPositionAssign())
        {
            NGUITools.SetActive(_freeSummon, false);
            NGUITools.SetActive(_canParliamentAssign, true);
            NGUITools.SetActive(_canHeroInventoryAvailable, false);
            return;
        }
        else if (HeroCardUtils.HasHeroInventoryAvailable())
        {
            NGUITools.SetActive(_freeSummon, false);
            NGUITools.SetActive(_canParliamentAssign, false);
            NGUITools.SetActive(_canHeroInventoryAvailable, true);
            return;
        }

        // Reached when nothing is pending, so all three badges are hidden.
        NGUITools.SetActive(_freeSummon, false);
        NGUITools.SetActive(_canParliamentAssign, false);
        NGUITools.SetActive(_canHeroInventoryAvailable, false);
    }

    private void OnBuildingSelected()
    {
        AudioManager.Instance.PlaySound("sfx_city_click_hero_council", false);
        // 判断建筑解锁等级
        if (_gameConfigInfo == null)
        {
            _gameConfigInfo = ConfigManager.inst.DB_GameConfig.GetData("parliament_unlock_level");
        }
        // Same gate as the badge refresh. With a value of 10 and a level 7 stronghold, the toast
        // receives "10" as parameter "0" and the circle stays closed.
        if (_gameConfigInfo != null && _gameConfigInfo.ValueInt > PlayerData.inst.CityData.mStronghold.mLevel)
        {
            Dictionary<string, string> para = new Dictionary<string, string>
                {
                    { "0", _gameConfigInfo.ValueInt.ToString() }
                };
            UIManager.inst.toast.Show(ScriptLocalization.GetWithPara("toast_hero_council_unlock_level", para, true), null, 3f, true);
            return;
        }

        // Reached when the stronghold meets the level or no config entry exists.
        CitadelSystem.inst.OpenTouchCircle();
    }
}
