/*
 * Dialog that shows a PeakednessBattle round: its title, the user's score, the time left in the
 * event, and a ranked list of alliance groups built from a template row. OnOpen subscribes to a
 * reward-assignment message and the per-second tick, and OnClose removes both, so each open must
 * be paired with a close. Two history loads are requested on open. Their callbacks only set
 * _uiDirty, and Update rebuilds the view on the next frame. The buttons open the reward preview,
 * reward distribution and score reward popups for the same round.
 */
using Foundation;
using Game;
using UI;
using UnityEngine;
using I2.Loc;
using System.Collections.Generic;

public class PeakednessBattleRewardDlg : Dialog
{
    public class Parameter : Dialog.DialogParameter
    {
        public RoundData roundData;
    }

    [SerializeField]
    private UILabel _labelTitle;

    [SerializeField]
    private UILabel _labelUserScore;

    [SerializeField]
    private GroupItemRender _itemRender;

    [SerializeField]
    private UITable _table;

    [SerializeField]
    private UIScrollView _scrollView;

    [SerializeField]
    private UILabel _labelLeftTime;

    [SerializeField]
    private UIViewport _viewport;

    [SerializeField]
    private GameObject _rootTip;

    private Parameter _parameter;
    /// <summary>
    /// Set by the load callbacks and consumed once per frame in Update. The rebuild therefore runs
    /// in the update loop, and two loads finishing in the same frame cause only one rebuild.
    /// </summary>
    private bool _uiDirty = false;
    private List<GroupItemRender> _allItemRender = new List<GroupItemRender>();

    public void Start()
    {
        // Viewport clipping uses the shared UI 2D camera.
        _viewport.sourceCamera = UIManager.inst.ui2DCamera;
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        MessageHub.inst.GetPortByAction("anniversary2:assignPhaseAllianceReward").AddEvent(OnRewardAssigned);

        Oscillator.Instance.secondEvent += OnSecondTick;

        _parameter = orgParam as Parameter;

        // The template row stays hidden; the visible rows are copies of it.
        _itemRender.gameObject.SetActive(false);

        PeakednessBattlePayload.Instance.LoadHistoryPahseInfo(_parameter.roundData.Key, _parameter.roundData.GroupId, delegate (bool result)
        {
            _uiDirty = true;
        });

        PeakednessBattlePayload.Instance.LoadAlliannceHistoryScoreRewardInfo(_parameter.roundData.Key, _parameter.roundData.GroupId, delegate (bool result)
        {
            _uiDirty = true;
        });

        // Reset after the requests because UpdateUI runs just below with the cached data.
        // Otherwise a load that finished during its own call would trigger a second, identical
        // rebuild.
        _uiDirty = false;

        _rootTip.SetActive(false);

        UpdateUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);

        MessageHub.inst.GetPortByAction("anniversary2:assignPhaseAllianceReward").RemoveEvent(OnRewardAssigned);

        Oscillator.Instance.secondEvent -= OnSecondTick;
    }

    protected void OnRewardAssigned(object orgSrc)
    {
        UpdateRedTip();
    }

    protected void OnSecondTick(int delta)
    {
        UpdateLeftTime();
    }

    protected void UpdateLeftTime()
    {
        // Time left is the event end minus the server time. At zero or below the dialog closes,
        // which also happens as soon as it opens if the event has already ended.
        long delta = ActivityManager.Intance.PeakednessBattle.EndTime - NetServerTime.inst.ServerTimestamp;

        if (delta <= 0)
        {
            UIManager.inst.CloseDlg();
            return;
        }

        Dictionary<string, string> para = new Dictionary<string, string>() {
			{ "0", Utils.FormatTime(delta, true, false, true)}
		};

        _labelLeftTime.text = ScriptLocalization.GetWithPara("event_alliance_war_closing_status", para, true);
    }

    private void Update()
    {
        if(_uiDirty)
        {
            _uiDirty = false;
            UpdateUI();
        }
    }

    private void UpdateRewardTip()
    {
        // The tip shows only to R5 members, and only when a score reward for the current round's
        // type is missing from those already received for this dialog's round.
        bool haveRewardToView = false;
        RoundData currentRound = ActivityManager.Intance.PeakednessBattle.CurrentRoundData;

        if (currentRound != null)
        {
            var all = ConfigManager.inst.DB_Anniversary2ScoreRewards.GetRewardInfoList((int)currentRound.RoundType);

            var userhaveGotten = PeakednessBattlePayload.Instance.GetHistoryAllianceReward(_parameter.roundData.Key);

            foreach(var item in all)
            {
                if(!userhaveGotten.Contains(item.ID))
                {
                    haveRewardToView = true;
                    break;
                }
            }
        }

        // can see red hint while has not reward gotten
        _rootTip.SetActive(haveRewardToView && Utils.IsR5Member());
    }

    private void UpdateUI()
    {
        UpdateRewardTip();
        UpdateLeftTime();
        _labelTitle.text = _parameter.roundData.RoundName;

        var score = PeakednessBattlePayload.Instance.GetHistoryScore(_parameter.roundData.Key);
        _labelUserScore.text = score.ToString();

        // DestroyImmediate removes the old rows at once, so Reposition below lays out only the new
        // ones. Destroy would leave them in the table until the end of the frame.
        foreach(var i in _allItemRender)
        {
            if(i)
            {
                DestroyImmediate(i.gameObject);
            }
        }
        _allItemRender.Clear();

        var data = PeakednessBattlePayload.Instance.GetHistoryGroupData(_parameter.roundData.Key);
        // Rank follows the order returned by GetHistoryGroupData, starting at 1, and only the
        // first row is marked as a success.
        int rank = 1;
        foreach (var group in data)
        {
            GameObject go = GameObject.Instantiate(_itemRender.gameObject);
            go.SetActive(true);
            // Parented without keeping the world position, with scale and rotation reset so the
            // copies match the table's space.
            go.transform.SetParent(_table.transform, false);
            go.transform.localScale = Vector3.one;
            go.transform.localRotation = Quaternion.identity;

            GroupItemRender item = go.GetComponent<GroupItemRender>();
            item.FeedData(group, rank, true);
            item.SetSuccess(rank == 1);
            rank += 1;
            _allItemRender.Add(item);
        }

        _table.Reposition();
        _scrollView.ResetPosition();
    }

    public void OnRewardPreviewButtonClicked()
    {
        //先加载类拿到reward
        AllianceRewardInstructionPopup.Parameter parameter = new AllianceRewardInstructionPopup.Parameter();

        // The round type selects the rank reward table shown in the preview.
        int kingdomkey = (int)_parameter.roundData.RoundType;

        parameter.AllRewardData = ConfigManager.inst.DB_Anniversary2RankRewards.GetDatas(kingdomkey);
        UIManager.inst.OpenPopup("AllianceWar/AllianceRewardInstructionPopup", parameter);
    }

    public void OnAwardButtonClicked()
    {
        // try award
        AllianceRewardDistributionPopup.Parameter param = new AllianceRewardDistributionPopup.Parameter();
        param.roundData = _parameter.roundData;
        // Opened with the war flagged as not running, the same way the score reward popup below is
        // opened.
        param.isWarRuning = false;
        UIManager.inst.OpenPopup("AllianceWar/AllianceRewardDistributionPopup", param);
    }

    private void OnUserScoreClaimedCallback()
    {
        UpdateRedTip();
    }

    public void OnScoreRewardClicked()
    {
        AllianceWarScoreRewardPopup.Parameter param = new AllianceWarScoreRewardPopup.Parameter();
        param.onUserScoreClaimed = OnUserScoreClaimedCallback;
        param.roundData = _parameter.roundData;
        param.warRunning = false;
        UIManager.inst.OpenPopup("AllianceWar/AllianceWarScoreRewardPopup", param);
    }

    private void UpdateRedTip()
    {
    }
}
