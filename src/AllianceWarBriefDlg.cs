/*
 * Shows the alliance war summary: a ranking of alliances, the personal score, the current kingdom,
 * a countdown that updates every second, and a badge counting claimable score rewards. OnOpen
 * sends the score rank request, loads the user's score reward info, and subscribes to reward-claim
 * messages and the second tick. It then draws once with whatever rank data is held.
 * OnAllianceRankLoaded decodes the reply and redraws. Claim messages and the reward-info load only
 * set _rewardDirty, and Update recounts the badge later. OnClose removes the subscriptions that
 * OnOpen added.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UI;

public class AllianceWarBriefDlg : Dialog
{
    [SerializeField]
    UILabel _labelTitle;             // 标题

    [SerializeField]
    UIScrollView _scrollView;

    [SerializeField]
    UITable _contentContainer;

    [SerializeField]
    AllianceWarRankItem _allianceWarRankItemTemplate;

    [SerializeField]
    UILabel _labelKingdom;       // X王国

    [SerializeField]
    UILabel _labelStatus;        // 规定时间

    [SerializeField]
    UILabel _labelMyScore;       // 个人积分：100

    [SerializeField]
    UIButton _buttonBackHome;        // 返回

    [SerializeField]
    Camera _camera;

    [SerializeField]
    UIViewport _viewport;

    [SerializeField]
    GameObject _rewardTipGo;

    [SerializeField]
    UILabel _rewardTipCount;

    /// <summary>
    /// This starts empty, so the first draw in OnOpen lists no alliances and has a StartTime of
    /// zero until the rank reply is decoded.
    /// </summary>
    AllianceWarRankData _allianceWarRankData = new AllianceWarRankData();
    List<AllianceWarRankItem> _allRankItem = new List<AllianceWarRankItem>();
    /// <summary>
    /// Callbacks set this flag, and Update clears and handles it. The badge is therefore recounted
    /// at most once per frame, however many events arrive.
    /// </summary>
    bool _rewardDirty = false;

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);

        _viewport.sourceCamera = UIManager.inst.ui2DCamera;
        _camera.gameObject.SetActive(true);
        // The template stays hidden; the visible rows are clones activated in CreateRankItem.
        _allianceWarRankItemTemplate.gameObject.SetActive(false);

        Hashtable postData = new Hashtable();
        // OnAllianceRankLoaded handles the reply. On failure it still redraws, using the
        // previously held data.
        RequestManager.inst.SendRequest("AC:getScoreRank", postData, new System.Action<bool, object>(OnAllianceRankLoaded), true);
        AllianceWarPayload.Instance.LoadUserScoreRewardInfo(() => { _rewardDirty = true; });
        MessageHub.inst.GetPortByAction("AC:gainScoreReward").AddEvent(OnRewardCliamed);
        UpdateTitle();
        UpdateUI();
        // This subscription must be paired with the unsubscribe in OnClose.
        Oscillator.Instance.secondEvent += OnSecondTick;
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        base.OnClose(orgParam);
        Oscillator.Instance.secondEvent -= OnSecondTick;
        MessageHub.inst.GetPortByAction("AC:gainScoreReward").RemoveEvent(OnRewardCliamed);
    }

    protected void UpdateTitle()
    {
        string title = string.Empty;
        // While the battle is open, the title is the report name plus the current round name in
        // parentheses, if a round is set and found. In every other case, or when that text is
        // empty, the summary name is used.
        PeakednessBattleActivityData pbd = ActivityManager.Intance.PeakednessBattle;
        if (pbd.IsOpend)
        {
            title = I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_report_name", true);

            RoundType round = pbd.CurrentRound;
            if (round != RoundType.NONE)
            {
                RoundData roundData = pbd.GetRoundData(round);
                if (roundData != null)
                {
                    title += string.Format("({0})", roundData.RoundName);
                }
            }
        }

        if (string.IsNullOrEmpty(title))
        {
            title = I2.Loc.ScriptLocalization.Get("alliance_warfare_summary_name", true);
        }

        this._labelTitle.text = title;
    }

    /// <summary>
    /// Decode runs only on success, but UpdateUI runs either way.
    /// </summary>
    protected void OnAllianceRankLoaded(bool result, object data)
    {
        if (result)
        {
            _allianceWarRankData.Decode(data);
        }
        UpdateUI();
    }

    protected AllianceWarRankItem CreateRankItem()
    {
        // AddChild puts the clone under the table. Each clone is tracked in _allRankItem so that
        // DestroyAllRankItem can remove it.
        GameObject gameObject = NGUITools.AddChild(_contentContainer.gameObject, _allianceWarRankItemTemplate.gameObject);
        gameObject.SetActive(true);
        AllianceWarRankItem item = gameObject.GetComponent<AllianceWarRankItem>();
        _allRankItem.Add(item);
        return item;
    }

    protected void DestroyAllRankItem()
    {
        foreach (var item in _allRankItem)
        {
            if (item && item.gameObject)
            {
                // DestroyImmediate removes the old rows at once, so the Reposition later in the
                // same UpdateUI call lays out only the new rows. The check skips rows whose object
                // is already gone.
                DestroyImmediate(item.gameObject);
            }
        }
        _allRankItem.Clear();
    }

    protected void UpdateUI()
    {
        DestroyAllRankItem();

        string targetAllianceName = string.Empty;
        foreach (var data in _allianceWarRankData.AllRankItemData)
        {
            AllianceWarRankItem item = CreateRankItem();
            item.SetData(_allianceWarRankData, data, _contentContainer);
            // The goto button is enabled only for alliances whose kingdom differs from the
            // player's home world_id.
            if (data.Kingdom != PlayerData.inst.userData.world_id)
            {
                item.SetGotoButtonEnabled(true);
            }
            else
            {
                item.SetGotoButtonEnabled(false);
            }

            // When the player is abroad, the ranked alliance from the visited kingdom becomes the
            // target. If several match, the last one in rank order is kept.
            if (PlayerData.inst.userData.IsForeigner && data.Kingdom == PlayerData.inst.userData.current_world_id)
            {
                targetAllianceName = data.AllianceName;
            }
        }

        if (!string.IsNullOrEmpty(targetAllianceName))
        {
            Dictionary<string, string> para = new Dictionary<string, string>()
            {
                {"0", targetAllianceName}
            };
            targetAllianceName = I2.Loc.ScriptLocalization.GetWithPara("toast_alliance_warfare_target_alliance", para, true);
        }

        // 个人积分：XXX
        {
            Dictionary<string, string> para = new Dictionary<string, string>()
            {
                {"0", _allianceWarRankData.Score.ToString()}
            };
            _labelMyScore.text = I2.Loc.ScriptLocalization.GetWithPara("toast_alliance_warfare_personal_score", para, true);
        }

        // X王国
        {
            Dictionary<string, string> para = new Dictionary<string, string>()
            {
                {"0", "#" + PlayerData.inst.userData.current_world_id}
            };
            string kingdomLabel = I2.Loc.ScriptLocalization.GetWithPara("alliance_warfare_current_kingdom_name", para, true);
            if (!string.IsNullOrEmpty(targetAllianceName))
            {
                // The target text is appended in parentheses, inside NGUI colour markup.
                kingdomLabel = string.Format("{0}[ff0000ff]({1})[-]", kingdomLabel, targetAllianceName);
            }
            this._labelKingdom.text = kingdomLabel;
        }

        _contentContainer.Reposition();
        _scrollView.ResetPosition();
        UpdateStatus();
    }

    public void OnButtonGoBackHomeClicked()
    {
        // Returning home happens only for a player who is abroad; anyone else gets a toast
        // instead.
        if (PlayerData.inst.userData.IsForeigner)
        {
            AllianceWarPayload.Instance.GotoBack();
            UIManager.inst.CloseDlg();
        }
        else
        {
            UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.Get("toast_alliance_warfare_return_inmotherland", true), null);
        }
    }

    public void OnButtonCloseClicked()
    {
        UIManager.inst.CloseDlg();
    }

    public void OnSecondTick(int delta)
    {
        UpdateStatus();
    }

    protected void UpdateStatus()
    {
        // Before StartTime the label counts down to the start; from StartTime on, it shows the
        // time left until AcEndTime. For example, with a start of 1000 and now at 940, the
        // preparing text shows 60 seconds. While StartTime is still zero, before the reply
        // arrives, the opened branch is shown.
        long now = NetServerTime.inst.ServerTimestamp;
        // 开始前
        if (now < _allianceWarRankData.StartTime)
        {
            long time = _allianceWarRankData.StartTime - NetServerTime.inst.ServerTimestamp;
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", Utils.FormatTime(time, true, true, true));
            _labelStatus.text = I2.Loc.ScriptLocalization.GetWithPara("alliance_warfare_preparing_status", para, true);
        }
        else // 已开始
        {
            long time = PlayerData.inst.userData.AcEndTime - NetServerTime.inst.ServerTimestamp;
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", Utils.FormatTime(time, true, true, true));
            _labelStatus.text = I2.Loc.ScriptLocalization.GetWithPara("alliance_warfare_opened_status", para, true);
        }
    }

    /// <summary>
    /// This uses the same round lookup as UpdateTitle but returns the RoundData itself, or null
    /// when the battle is closed or no round is set.
    /// </summary>
    protected RoundData CurrentRoundData
    {
        get
        {
            PeakednessBattleActivityData pbd = ActivityManager.Intance.PeakednessBattle;
            if (pbd.IsOpend)
            {
                RoundType round = pbd.CurrentRound;
                if (round != RoundType.NONE)
                {
                    RoundData roundData = pbd.GetRoundData(round);
                    return roundData;
                }
            }
            return null;
        }
    }


    public void OnScoreRewardClicked()
    {
        AllianceWarScoreRewardPopup.Parameter parameter = new AllianceWarScoreRewardPopup.Parameter();
        parameter.roundData = this.CurrentRoundData;
        // The popup opens marked as war running, with the current round, which is null when there
        // is none.
        parameter.warRunning = true;
        UIManager.inst.OpenPopup("AllianceWar/AllianceWarScoreRewardPopup", parameter);
    }

    private void OnRewardCliamed(object data)
    {
        _rewardDirty = true;
    }

    void Update()
    {
        if (_rewardDirty)
        {
            _rewardDirty = false;
            OnUserScoreUpdate();
        }
    }

    private void OnUserScoreUpdate()
    {
        // The default config list is used unless the battle is open and has a current round; in
        // that case that round's list replaces it.
        List<AllianceWarScoreRewardInfo> rewards = ConfigManager.inst.DB_AllianceWarScoreReward.RewardInfoList;

        if (ActivityManager.Intance.PeakednessBattle.IsOpend)
        {
            RoundData rd = ActivityManager.Intance.PeakednessBattle.CurrentRoundData;
            if (rd != null)
            {
                rewards = ConfigManager.inst.DB_Anniversary2ScoreRewards.GetRewardInfoList((int)rd.RoundType);
            }
        }

        long userScore = AllianceWarPayload.Instance.UserScore;
        int rewardAvailableCount = 0;
        List<string> cliamedTarget = AllianceWarPayload.Instance.CliamedRewardList;
        foreach (var reward in rewards)
        {
            // A reward is counted when the user's score is strictly above its requirement and its
            // ID is not in the claimed list. For example, a score of 1200 with unclaimed rewards
            // at 1000 and 1500 counts 1. At zero the badge is hidden, but the count text is still
            // set.
            if (userScore > reward.ScoreReq && !cliamedTarget.Contains(reward.ID))
            {
                rewardAvailableCount++;
            }
        }

        _rewardTipGo.SetActive(rewardAvailableCount > 0);
        _rewardTipCount.text = rewardAvailableCount.ToString();
    }
}
