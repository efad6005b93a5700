/*
 * Shows one alliance's slot in a group list and handles its taps. SetData stores the alliance
 * record, round and group type, then redraws. The group type chooses between a score view for
 * battle results and live battles and a supporter-count view otherwise. BATTLING also shows ore
 * amount and rate and enables jumping to the alliance building. Tapping the slot reports the
 * alliance through OnGroupAlliancePicked and fires OnGroupAllianceSelectedStatusCleared before
 * marking itself selected. The info and detail buttons flip between the compact view and the full
 * PeakednessBattleAllianceView with a scale animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class PeakednessBattleGroupSlot : MonoBehaviour
{
    [SerializeField]
    private PeakednessBattleAllianceView _allianceView;
    [SerializeField]
    private GameObject _rootCurrentView;
    [SerializeField]
    private UILabel _labelKingdom;
    [SerializeField]
    private UILabel _labelKingName;
    [SerializeField]
    private UILabel _labelAllianceName;
    [SerializeField]
    private UILabel _labelPower;
    [SerializeField]
    private AllianceSymbol _allianceSymbol;
    [SerializeField]
    private UITexture _textureRank;
    [SerializeField]
    private GameObject _objectPromoted;
    [SerializeField]
    private UILabel _labelOreAmount;
    [SerializeField]
    private UILabel _labelOreSpeed;
    [SerializeField]
    private UILabel _labelScoreOrCheerup;
    [SerializeField]
    private GameObject _objCheerupSelected;
    [SerializeField]
    private GameObject _objGotoAllianceBuildingButton;
    [SerializeField]
    private UISprite _spriteFlag;
    [SerializeField]
    private GameObject _caseGrouping;
    [SerializeField]
    private GameObject _caseGroupResult;
    [SerializeField]
    private GameObject _objectResultRank;
    [SerializeField]
    private GameObject _objAllianceHighlight;
    [SerializeField]
    private GameObject _objAllianceOppositeHighlight;
    [SerializeField]
    private GameObject _objSearchHighlight;
    [SerializeField]
    private GameObject _objSupportedByYou;

    private PeakednessBattleGroupAllianceData _groupAllianceData;
    private PeakednessBattleGroupResultDlg.GroupType _groupType;
    private long _index;
    private RoundType _roundType;
    /// <summary>
    /// True while the flip animation runs; it blocks a second flip from starting.
    /// </summary>
    private bool _isDetailPlaying = false;
    private bool _isHighlight;
    private bool _isSearchHighlight;

    /// <summary>
    /// Reused buffer for localization parameters, cleared before each use.
    /// </summary>
    private Dictionary<string, string> _keyParam = new Dictionary<string, string>();

    public System.Action<PeakednessBattleGroupAllianceData> OnGroupAlliancePicked;
    public Action OnGroupAllianceSelectedStatusCleared;

    public void SetData(long index, RoundType roundType, PeakednessBattleGroupResultDlg.GroupType groupType, 
        PeakednessBattleGroupAllianceData groupAllianceData, bool isHighlight = false, bool isSearchHighlight = false)
    {
        _groupAllianceData = groupAllianceData;
        _groupType = groupType;
        _index = index;
        _roundType = roundType;
        _isHighlight = isHighlight;
        _isSearchHighlight = isSearchHighlight;

        // Every new data set starts on the compact view with the detail view hidden, undoing any
        // earlier flip.
        _rootCurrentView.SetActive(true);
        if(_allianceView)
        {
            _allianceView.gameObject.SetActive(false);
        }

        UpdateUI();
    }

    private void UpdateUI()
    {
        if(_groupAllianceData == null)
        {
            return;
        }

        // The detail view and several labels are optional, so they are tested before use. The
        // detail view is filled now so it is ready when the slot flips to it.
        if(_allianceView)
        {
            _allianceView.SetData(_groupAllianceData);
        }

        _labelKingdom.text = string.Format("#{0}", _groupAllianceData.worldId);
        if (_labelKingName)
        {
            _labelKingName.text = _groupAllianceData.kingName;
            _labelKingName.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(_groupAllianceData.kingName));
        }
        _labelAllianceName.text = string.Format("({0}){1}", _groupAllianceData.allianceTag, _groupAllianceData.allianceName);
        if (_labelPower)
        {
            _labelPower.text = _groupAllianceData.alliancePower.ToString();
        }
        _allianceSymbol.SetSymbols(_groupAllianceData.allianceSymbolCode);
        if(_spriteFlag)
        {
            _spriteFlag.spriteName = _groupAllianceData.WorldFlagName;
        }

        NGUITools.SetActive(_caseGrouping, false);
        NGUITools.SetActive(_caseGroupResult, false);
        if (_groupType == PeakednessBattleGroupResultDlg.GroupType.BATTLE_GROUP_RESULT || _groupType == PeakednessBattleGroupResultDlg.GroupType.BATTLING)
        {
            double scorePerOre = 0d;
            // The activity-specific score-per-ore key is used while the activity is open. A
            // missing config leaves the factor at 0, so the score shows as 0.
            string key = "alliance_warfare_score_per_ore";
            if (ActivityManager.Intance.PeakednessBattle.IsOpend)
            {
                key = "anniversary_2_alliance_warfare_score_per_ore";
            }
            GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData(key);
            if(config != null)
            {
                scorePerOre = config.Value;
            }

            _keyParam.Clear();
            // The shown score is score times the factor, rounded to a whole number. E.g. score
            // 1250 with factor 0.4 gives 500.
            _keyParam.Add("0", Math.Round(_groupAllianceData.score * scorePerOre, 0).ToString());
            _labelScoreOrCheerup.text = global::I2.Loc.ScriptLocalization.GetWithPara("alliance_warfare_match_ranking_status", _keyParam, true);
            NGUITools.SetActive(_caseGroupResult, true);
            // Only ranks 1 to 3 get an icon, loaded as icon_no plus the rank, and the rank object
            // appears only once the battle is finished.
            if (_groupAllianceData.rank >= 1 && _groupAllianceData.rank <= 3)
            {
                NGUITools.SetActive(_objectResultRank, _groupAllianceData.IsBattleFinished);
                BuilderFactory.Instance.HandyBuild(_textureRank, "Texture/LeaderboardIcons/icon_no" + _groupAllianceData.rank, null, true, false, string.Empty);
            }
            else
            {
                NGUITools.SetActive(_objectResultRank, false);
            }
        }
        else
        {
            _keyParam.Clear();
            _keyParam.Add("0", _groupAllianceData.cheerupMemberCount.ToString());
            _labelScoreOrCheerup.text = global::I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_supporters_status", _keyParam, true);
            NGUITools.SetActive(_caseGrouping, true);
        }
        
        // The promoted mark needs first place in a finished battle and never appears in the
        // finals.
        NGUITools.SetActive(_objectPromoted, _groupAllianceData.rank == 1 && _groupAllianceData.IsBattleFinished && _roundType != RoundType.Finals);
        // Selection marks are reset on every redraw; ShowSelectedStatus sets them again.
        NGUITools.SetActive(_objCheerupSelected, false);
        NGUITools.SetActive(_objGotoAllianceBuildingButton, false);
        NGUITools.SetActive(_objAllianceHighlight, _isHighlight);
        NGUITools.SetActive(_objAllianceOppositeHighlight, _isHighlight);
        NGUITools.SetActive(_objSearchHighlight, _isSearchHighlight);
        NGUITools.SetActive(_objSupportedByYou, _groupAllianceData.IsCheerupBefore);
        if(_groupType == PeakednessBattleGroupResultDlg.GroupType.BATTLING)
        {
            _keyParam.Clear();
            _keyParam.Add("0", _groupAllianceData.currentOreAmount.ToString());
            _labelOreAmount.text = global::I2.Loc.ScriptLocalization.GetWithPara("alliance_war_mine_name", _keyParam, true);
            long scoreCycle = ConfigManager.inst.DB_GameConfig.GetLongValue("alliance_warfare_score_settlement_frequency", 0);
            double scorePerOre = ConfigManager.inst.DB_GameConfig.GetDoubleValue("anniversary_2_alliance_warfare_score_per_ore", 0);
            // The rate is current ore times the anniversary factor, truncated, per settlement
            // period. E.g. 300 ore, factor 0.5 and period 60 give "(+150/60" followed by the
            // localized seconds word and ")".
            _labelOreSpeed.text = string.Format("(+{0}/{1}{2})", (long)(_groupAllianceData.currentOreAmount * scorePerOre), scoreCycle, Utils.XLAT("id_sec"));
        }
    }

    public void OnGotoButtonClick()
    {
        if(_groupType == PeakednessBattleGroupResultDlg.GroupType.BATTLING && _groupAllianceData != null)
        {
            // Jumps only for a BATTLING slot whose building location has a positive K. Every other
            // case, including a non-BATTLING slot, shows the toast instead.
            if(_groupAllianceData.AllianceBuildingLocation.K > 0)
            {
                // Open popups and the dialog are closed before the map jump.
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                LPTile tile = new LPTile();
                tile.k = _groupAllianceData.AllianceBuildingLocation.K;
                tile.x = _groupAllianceData.AllianceBuildingLocation.X;
                tile.y = _groupAllianceData.AllianceBuildingLocation.Y;
                LinkerHub.Instance.LHGotoTile(tile);
                return;
            }
        }

        UIManager.inst.toast.Show(Utils.XLAT("toast_kingom_conquest_watch_no_one_there"), null, 3f, true);
    }

    public void OnInfoButtonClick()
    {        
        // Flips from the detail view back to the compact view.
        if (!_isDetailPlaying && _allianceView != null)
        {
            StartCoroutine(PlayToggleAnimation(_allianceView.gameObject, _rootCurrentView));
        }
    }

    public void OnSlotClick()
    {
        if(OnGroupAlliancePicked != null)
        {
            OnGroupAlliancePicked(_groupAllianceData);
        }
        
        // The pick callback runs first. ShowSelectedStatus then fires the clear callback before
        // setting this slot's marks, so anything that callback clears happens before the new marks
        // appear.
        ShowSelectedStatus();
    }

    public void OnDetailClick()
    {
        if(_isDetailPlaying)
        {
            return;
        }

        if (_allianceView != null)
        {
            // Flips from the compact view to the detail view.
            StartCoroutine(PlayToggleAnimation(_rootCurrentView, _allianceView.gameObject));
        }
    }

    public IEnumerator PlayToggleAnimation(GameObject previous, GameObject final)
    {
        this._isDetailPlaying = true;
        // Squashes the slot to zero width over 0.3 s, swaps the two views, then grows it back.
        // BATTLING slots use 0.8 as their resting scale.
        float time = 0.3f;
        float multiFactor = 1f;
        if(_groupType == PeakednessBattleGroupResultDlg.GroupType.BATTLING)
        {
            multiFactor = 0.8f;
        }
        iTween.ScaleTo(base.gameObject, new Vector3(0f, 1f * multiFactor, 1f * multiFactor), time);
        yield return new WaitForSeconds(time);
        previous.SetActive(false);
        final.SetActive(true);
        iTween.ScaleTo(base.gameObject, new Vector3(1f * multiFactor, 1f * multiFactor, 1f * multiFactor), time);
        // The flag clears when the grow-back tween starts, not when it finishes.
        this._isDetailPlaying = false;
    }

    /// <summary>
    /// Clears only this slot's marks and does not notify the owner, unlike HideAllSelectedStatus.
    /// </summary>
    public void HideSelectedStatus()
    {
        NGUITools.SetActive(_objCheerupSelected, false);
        NGUITools.SetActive(_objGotoAllianceBuildingButton, false);
    }

    public void ShowSelectedStatus()
    {
        HideAllSelectedStatus();
        // GROUP_RESULT and BATTLING show the cheer-up selection mark. Only BATTLING shows the
        // go-to-building button.
        if (_groupType == PeakednessBattleGroupResultDlg.GroupType.GROUP_RESULT || _groupType == PeakednessBattleGroupResultDlg.GroupType.BATTLING)
        {
            NGUITools.SetActive(_objCheerupSelected, true);
        }
        NGUITools.SetActive(_objGotoAllianceBuildingButton, _groupType == PeakednessBattleGroupResultDlg.GroupType.BATTLING);
    }

    private void HideAllSelectedStatus()
    {
        if(OnGroupAllianceSelectedStatusCleared != null)
        {
            OnGroupAllianceSelectedStatusCleared();
        }
    }
}
