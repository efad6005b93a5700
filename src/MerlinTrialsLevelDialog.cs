using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// One day's trial: the trial's levels one at a time (starting at the level of the next battle to
/// fight), each level's battles as city markers at their map coordinates with a chest under each.
/// Tapping a marker opens its challenge/details menu; a battle fought refreshes the markers and
/// moves on to the next level when the level is cleared.
/// </summary>
public class MerlinTrialsLevelDialog : Dialog
{
    public class Parameter : DialogParameter
    {
        public int day;
    }

    public UITexture background;
    public UILabel titleLabel;
    public UIButton prevLevelBtn;
    public UIButton nextLevelBtn;
    public GameObject mapRoot;
    /// <summary>Battle marker; the template stays hidden and is cloned per battle.</summary>
    public MerlinTrialCityItem cityTemplate;
    /// <summary>Chest under each marker; the template stays hidden and is cloned per battle.</summary>
    public MerlinTrialChestItem chestTemplate;

    /// <summary>How far below its marker a battle's chest sits.</summary>
    public float chestOffsetY = -120f;

    private int _day;
    private long _groupId;
    private int _level;
    private readonly List<MerlinTrialCityItem> _cities = new List<MerlinTrialCityItem>();
    private readonly List<MerlinTrialChestItem> _chests = new List<MerlinTrialChestItem>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        cityTemplate.gameObject.SetActive(false);
        chestTemplate.gameObject.SetActive(false);

        Parameter param = orgParam as Parameter;
        if (param != null)
        {
            _day = param.day;
            _groupId = ConfigManager.inst.DB_MerlinTrialsGroup.Day2Group(_day);
            MerlinTrialsLayerInfo latest = MerlinTrialsHelper.inst.LatestLevelConfig(_groupId);
            _level = latest != null ? latest.level : ConfigManager.inst.DB_MerlinTrialsLayer.GetMinLevel(_groupId);
        }
        UpdateLevel();
        // The chest states come with the battle status of the trial.
        MerlinTrialsHelper.inst.RequestBattleStatus(_groupId, (object data) =>
        {
            if (!_state.isStatesInvalid)
            {
                UpdateLevel();
            }
        });
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearMarkers();
    }

    void UpdateLevel()
    {
        ClearMarkers();

        MerlinTrialsGroupInfo group = ConfigManager.inst.DB_MerlinTrialsGroup.Get(_groupId);
        long layerId = ConfigManager.inst.DB_MerlinTrialsLayer.GetLayerId(_groupId, _level);
        MerlinTrialsLayerInfo layer = ConfigManager.inst.DB_MerlinTrialsLayer.Get(layerId);
        if (group == null || layer == null)
        {
            return;
        }
        BuilderFactory.Instance.HandyBuild(background, layer.BackgroundPath);
        titleLabel.text = string.Format("{0} {1}", group.LocName, Utils.XLAT("id_lv") + _level);
        prevLevelBtn.isEnabled = _level > ConfigManager.inst.DB_MerlinTrialsLayer.GetMinLevel(_groupId);
        nextLevelBtn.isEnabled = _level < ConfigManager.inst.DB_MerlinTrialsLayer.GetMaxLevel(_groupId);

        List<MerlinTrialsMainInfo> battles = ConfigManager.inst.DB_MerlinTrialsMain.GetAllByLayerId(_groupId, layerId);
        if (battles == null)
        {
            return;
        }
        for (int i = 0; i < battles.Count; i++)
        {
            Vector3 position = new Vector3(battles[i].coordinateX, battles[i].coordinateY, 0f);

            GameObject cityGo = NGUITools.AddChild(mapRoot, cityTemplate.gameObject);
            cityGo.SetActive(true);
            cityGo.transform.localPosition = position;
            MerlinTrialCityItem city = cityGo.GetComponent<MerlinTrialCityItem>();
            city.FeedData(new MerlinTrialCityItemData
            {
                battleId = battles[i].internalId,
                onSelectAction = OnSelect,
                onFocusAction = OnSelect,
                onBattleFinishAction = OnBattleFinished
            });
            _cities.Add(city);

            GameObject chestGo = NGUITools.AddChild(mapRoot, chestTemplate.gameObject);
            chestGo.SetActive(true);
            chestGo.transform.localPosition = position + new Vector3(0f, chestOffsetY, 0f);
            MerlinTrialChestItem chest = chestGo.GetComponent<MerlinTrialChestItem>();
            chest.FeedData(new MerlinTrialChestItemData { battleId = battles[i].internalId });
            _chests.Add(chest);
        }
    }

    void ClearMarkers()
    {
        for (int i = 0; i < _cities.Count; i++)
        {
            _cities[i].Dispose();
            Destroy(_cities[i].gameObject);
        }
        _cities.Clear();
        for (int i = 0; i < _chests.Count; i++)
        {
            _chests[i].Dispose();
            Destroy(_chests[i].gameObject);
        }
        _chests.Clear();
    }

    /// <summary>Shows the menu of the battle tapped (or focused); -1 closes every menu.</summary>
    void OnSelect(long battleId)
    {
        for (int i = 0; i < _cities.Count; i++)
        {
            _cities[i].ShowCircleMenu(_cities[i].BattleId == battleId);
        }
    }

    /// <summary>
    /// A battle of this trial was fought (the march screen keeps the progress and shows the
    /// report and the completion popup): the markers are refreshed, and a cleared level moves on
    /// to the next one.
    /// </summary>
    void OnBattleFinished(long battleId)
    {
        if (_state.isStatesInvalid)
        {
            return;
        }
        if (MerlinTrialsHelper.inst.GetMonsterStatus(battleId) == MerlinMonsterStatus.defeated &&
            MerlinTrialsHelper.inst.IsLastBattleOfLevel(battleId) &&
            !MerlinTrialsHelper.inst.IsLastBattleOfGroup(battleId) &&
            _level < ConfigManager.inst.DB_MerlinTrialsLayer.GetMaxLevel(_groupId))
        {
            _level++;
        }
        UpdateLevel();
    }

    public void OnPrevLevelClicked()
    {
        if (_level > ConfigManager.inst.DB_MerlinTrialsLayer.GetMinLevel(_groupId))
        {
            _level--;
            UpdateLevel();
        }
    }

    public void OnNextLevelClicked()
    {
        if (_level < ConfigManager.inst.DB_MerlinTrialsLayer.GetMaxLevel(_groupId))
        {
            _level++;
            UpdateLevel();
        }
    }

    public void OnBackBtnClicked()
    {
        UIManager.inst.BackToPreDlg();
    }
}
