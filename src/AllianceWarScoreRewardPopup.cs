/*
 * Shows the user's current score and a list of score reward rows, either for a live alliance war
 * or for a past round's history. OnShow subscribes to the live score event, starts the matching
 * score load and builds the rows at once. When a score arrives, the label is refreshed and each
 * row's data is set again. For history, the load callback also sets a dirty flag, so Update
 * rebuilds all rows on the next frame.
 */
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class AllianceWarScoreRewardPopup : UI.Popup
{
    /// <summary>
    /// When warRunning is false and roundData is set, the popup reads the stored history score.
    /// </summary>
    public class Parameter : UI.Popup.PopupParameter
    {
        public System.Action onUserScoreClaimed;
        public bool warRunning;
        public RoundData roundData;
    }

    [SerializeField]
    UILabel _labelCurrentScore;
    [SerializeField]
    UIScrollView _scrollView;
    [SerializeField]
    UIGrid _tableContainer;
    [SerializeField]
    AllianceWarScoreRewardItem _rewardItemTemplate;

    Parameter param;

    readonly System.Collections.Generic.List<AllianceWarScoreRewardItem> _allPitRewardItem = new System.Collections.Generic.List<AllianceWarScoreRewardItem>();
    bool _uiDirty = false;

    /// <summary>
    /// With warRunning false and roundData set, this reads the history score for roundData.Key;
    /// every other case, including a running war that has roundData, reads the live score.
    /// </summary>
    long UserScore
    {
        get
        {
            if (!param.warRunning && param.roundData != null)
            {
                return PeakednessBattlePayload.Instance.GetHistoryScore(param.roundData.Key);
            }
            else
            {
                return AllianceWarPayload.Instance.UserScore;
            }
        }
    }

    /// <summary>
    /// This is chosen only by whether roundData is present and ignores warRunning, so the reward
    /// table and the score source can come from different modes.
    /// </summary>
    System.Collections.Generic.List<AllianceWarScoreRewardInfo> AllRewardInfoList
    {
        get
        {
            if (param.roundData != null)
            {
                return ConfigManager.inst.DB_Anniversary2ScoreRewards.GetRewardInfoList((int)param.roundData.RoundType);
            }
            else
            {
                return ConfigManager.inst.DB_AllianceWarScoreReward.RewardInfoList;
            }
        }
    }

    AllianceWarScoreRewardItem CreateRewardItem()
    {
        // The template is kept inactive, so each clone must be activated; SetParent with false
        // keeps its local layout under the grid.
        GameObject obj = UnityEngine.Object.Instantiate(_rewardItemTemplate.gameObject);
        obj.transform.SetParent(_tableContainer.transform, false);
        obj.SetActive(true);

        AllianceWarScoreRewardItem rewardItem = obj.GetComponent<AllianceWarScoreRewardItem>();

        rewardItem.OnUserScoreClaimed += OnUserScoreClaimedHandler;

        // Tracking the row here lets DestroyAllRewardItem unhook this handler later.
        _allPitRewardItem.Add(rewardItem);
        return rewardItem;
    }

    void DestroyAllRewardItem()
    {
        foreach (var item in _allPitRewardItem)
        {
            if (item)
            {
                item.OnUserScoreClaimed -= OnUserScoreClaimedHandler;
                // The row is destroyed immediately so the grid Reposition in the same UpdateUI
                // pass does not lay out the old rows.
                UnityEngine.Object.DestroyImmediate(item.gameObject);
            }
        }
        _allPitRewardItem.Clear();
    }

    void OnUserScoreClaimedHandler()
    {
        if (param != null && param.onUserScoreClaimed != null)
        {
            param.onUserScoreClaimed();
        }
    }

    #region PopUIDialog interface

    public override void OnShow(UIControler.UIParameter parameter)
    {
        base.OnShow(parameter);

        // The rest of the popup assumes param is not null and reads it without checks.
        param = parameter as AllianceWarScoreRewardPopup.Parameter;
        _rewardItemTemplate.gameObject.SetActive(false);

        AllianceWarPayload.Instance.OnUserScoreReady += OnUserScoreUpdate;

        if (!param.warRunning && param.roundData != null)
        {
            PeakednessBattlePayload.Instance.LoadUserHistoryScoreRewardInfo(param.roundData.Key, param.roundData.GroupId, (result) =>
            {
                OnUserScoreUpdate();
                _uiDirty = true;
            });
        }
        else
        {
            // The result arrives through OnUserScoreReady, subscribed just above.
            AllianceWarPayload.Instance.LoadUserScoreRewardInfo(null);
        }

        UpdateUI();
    }

    void Update()
    {
        if (_uiDirty)
        {
            _uiDirty = false;
            UpdateUI();
        }
    }

    public override void OnHide(UIControler.UIParameter parameter)
    {
        base.OnHide(parameter);

        AllianceWarPayload.Instance.OnUserScoreReady -= OnUserScoreUpdate;
    }
    #endregion

    /// <summary>
    /// Each call discards all rows and clones one row per reward info, in list order.
    /// </summary>
    void UpdateUI()
    {
        DestroyAllRewardItem();
        var iter = AllRewardInfoList.GetEnumerator();
        while (iter.MoveNext())
        {
            var rewardInfo = iter.Current;
            AllianceWarScoreRewardItem rewardItem = CreateRewardItem();
            rewardItem.SetData(rewardInfo, param.roundData, param.warRunning);
        }
        _tableContainer.Reposition();
        _scrollView.ResetPosition();
    }

    void OnUserScoreUpdate()
    {
        _labelCurrentScore.text = Utils.XLAT("event_royal_battle_personal_score", "0", UserScore);
        // The rows built before the score came are set again in place, so a claim on its way keeps its row.
        List<AllianceWarScoreRewardInfo> rewardInfoList = AllRewardInfoList;
        // Row i is paired with entry i, so the list must hold at least as many entries as there
        // are rows.
        for (int i = 0; i < _allPitRewardItem.Count; i++)
        {
            _allPitRewardItem[i].SetData(rewardInfoList[i], param.roundData, param.warRunning);
        }
    }

    public void OnButtonCloseClicked()
    {
        UIManager.inst.ClosePopup(this.ID);
    }
}
