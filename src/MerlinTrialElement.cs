/*
 * Drives one day tile in the dialog's row of seven trial days. Init reads the
 * MerlinTrialElementData it was fed and fills the tile from config and from MerlinTrialsHelper:
 * the day name, the group image and name, the clear count, the pass mark and the background color.
 * On the active day it also spawns an effect and subscribes OnSecond to the once-per-second
 * Oscillator tick to refresh the countdown. Dispose deletes the effect and unsubscribes under the
 * same active and availability checks. SetSelected decides which buttons show, and the click
 * handlers open the detail, rank, level or reward screens for this tile's day.
 */
using System;
using UI;
using UnityEngine;

public class MerlinTrialElement : ComponentRenderBase
{
    /// <summary>
    /// Covers the tile when its day is not the active one.
    /// </summary>
    public GameObject _maskGO;
    public GameObject _selectGO;
    public UILabel _day;
    public UILabel _dayTips;
    public UILabel _countdown;
    public UITexture _imageTexture;
    public UILabel _trialName;
    public UISprite _backgroundColor;
    public UISprite _trialsPassSprite;
    /// <summary>
    /// The rank area stays visible on every tile, active or not.
    /// </summary>
    public GameObject _rank;
    public GameObject _check;
    public GameObject _challenge;
    public GameObject _dailyChest;
    public GameObject _helpGo;
    public UILabel _checkLabel;
    public UILabel _helpLabel;
    public UILabel _rankLable;
    public UILabel _battleLabel;

    /// <summary>
    /// Set by Init from the fed data. Dispose and OnDailyChestClick test it for null before use.
    /// </summary>
    private MerlinTrialElementData _elementData;
    /// <summary>
    /// Created only for the active tile. Dispose deletes it and clears the reference.
    /// </summary>
    private IVfx _vfx;

    public override void Init()
    {
        base.Init();
        // If the fed data is of another type, the cast gives null and the tile is left as it was.
        _elementData = data as MerlinTrialElementData;
        if (_elementData == null)
        {
            return;
        }

        // Only the active day shows the countdown, and every other day shows the mask.
        _maskGO.SetActive(!_elementData.active);
        _countdown.gameObject.SetActive(_elementData.active);
        _rank.SetActive(true);
        _dailyChest.SetActive(_elementData.rewardable);

        // Selection visuals are reset here, and SetSelected below turns them on again for the
        // active tile only.
        _selectGO.SetActive(false);
        _check.SetActive(false);
        _challenge.SetActive(false);

        // Day index 0 is shown as Sunday, and 1 to 6 as Monday to Saturday.
        _day.text = MerlinTrialsHelper.inst.GetDayString(_elementData.day);

        var group = ConfigManager.inst.DB_MerlinTrialsGroup.GetByDay(_elementData.day);
        BuilderFactory.Instance.HandyBuild(_imageTexture, group.ImagePath);
        _trialName.text = group.LocName;

        var completeNumber = MerlinTrialsHelper.inst.GetCompleteNumbers(_elementData.day);
        // With 3 of 10 battles cleared, parameter "0" becomes "3" and "1" becomes "10" in the
        // localized status text.
        var totalNumber = ConfigManager.inst.DB_MerlinTrialsMain.GetMaxNumByGroupId(group.internalId);
        var i18nParam = new System.Collections.Generic.Dictionary<string, string>();
        i18nParam.Add("0", completeNumber.ToString());
        i18nParam.Add("1", totalNumber.ToString());
        _rankLable.text = I2.Loc.ScriptLocalization.GetWithPara("trial_challenge_number_cleared_status", i18nParam);

        NGUITools.SetActive(_trialsPassSprite.gameObject, MerlinTrialsHelper.inst.IsGroupComplete(group.internalId));
        Color color;
        // The group's backgroundColor is an HTML color string, such as a hex "#RRGGBB" value,
        // parsed by Unity.
        ColorUtility.TryParseHtmlString(group.backgroundColor, out color);
        _backgroundColor.color = color;

        // Only the active tile starts selected, which shows its challenge button.
        SetSelected(_elementData.active);
        if (_elementData.active)
        {
            _vfx = VfxManager.Instance.Create(group.EffectPath);
            if (_vfx != null)
            {
                // The effect is moved to the NGUI layer and played at this tile's transform.
                NGUITools.SetLayer(_vfx.gameObject, LayerMask.NameToLayer("NGUI"));
                _vfx.Play(transform);
            }
        }

        if (_elementData.active && Oscillator.IsAvailable)
        {
            // Only the active tile listens to the tick, so only its countdown updates.
            Oscillator.Instance.secondEvent += OnSecond;
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        if (_vfx != null)
        {
            VfxManager.Instance.Delete(_vfx);
            _vfx = null;
        }
        // Uses the same conditions as the subscription in Init, so only the active tile removes a
        // handler.
        if (_elementData != null && _elementData.active && Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    /// <summary>
    /// Remaining time is Deadline minus serverTime. For example, a deadline of 1000 and a server
    /// time of 940 formats 60 seconds. Deadline stays 0 until a status response sets it, and the
    /// label is left unchanged while it is 0 or less.
    /// </summary>
    public void OnSecond(int serverTime)
    {
        if (MerlinTrialsHelper.inst.Deadline <= 0)
            return;
        if (null != _countdown)
        {
            var dtt = MerlinTrialsHelper.inst.Deadline - serverTime;
            _countdown.text = Utils.FormatTime1(dtt);
        }
    }

    public void OnDetailClick()
    {
        // The popup opens on this tile's day and can then page to other days.
        UIManager.inst.OpenPopup("MerlinTrials/TrialDetailsPopup", new MerlinTrialsDetailPopup.Parameter()
        {
            index = _elementData.day,
        });
    }

    public void OnRankClick()
    {
        var group = ConfigManager.inst.DB_MerlinTrialsGroup.GetByDay(_elementData.day);

        // Nothing opens when no group is configured for this day.
        if (group != null)
        {
            UIManager.inst.OpenDlg("MerlinTrials/MerlinTrialsRankDlg", new MerlinTrialsRankDlg.Parameter()
            {
                rankType = MerlinTrialsRankDlg.RankType.SINGLE,
                groupId = group.internalId
            });
        }
    }

    /// <summary>
    /// Reached from the check button, which SetSelected shows only on inactive tiles. If this day
    /// maps to the same group as today, a toast is shown instead of the level dialog. For example,
    /// if days 2 and 5 share a group and today is 2, checking day 5 toasts.
    /// </summary>
    public void OnCheckClick()
    {
        var day = _elementData.day;
        var todayIndex = MerlinTrialsHelper.inst.Day;
        var targetGroupId = ConfigManager.inst.DB_MerlinTrialsGroup.Day2Group(day);
        var todayGroupId = ConfigManager.inst.DB_MerlinTrialsGroup.Day2Group(todayIndex);
        if (day != todayIndex && targetGroupId == todayGroupId)
        {
            //toast not today but other chosen. same group
            UIManager.inst.toast.Show(Utils.XLAT("toast_same_trial_reopen"));
            return;
        }

        GotoLevelDialog();
    }

    public void OnChallengeClick()
    {
        GotoLevelDialog();
    }

    /// <summary>
    /// Passes the day to the dialog, which clears selection on all tiles and then selects this one.
    /// </summary>
    public void OnSelected()
    {
        if (_elementData.onSelectHandler != null)
        {
            _elementData.onSelectHandler(_elementData.day);
        }
    }

    public int GetIndex()
    {
        return _elementData.day;
    }

    public bool IsActive()
    {
        return _elementData.active;
    }

    /// <summary>
    /// On the active tile, selecting shows the challenge button and never the check button. On
    /// other tiles it shows the check button instead. The help and select markers follow the flag
    /// on both kinds of tile, and the labels are set only when selecting.
    /// </summary>
    public void SetSelected(bool selected)
    {
        _selectGO.SetActive(selected);
        _helpGo.SetActive(selected);
        if (_elementData.active)
        {
            _check.SetActive(false);
            _challenge.SetActive(selected);
            _battleLabel.text = Utils.XLAT("trial_set_off_button");
        }
        else
        {
            _check.SetActive(selected);
            _challenge.SetActive(false);
        }

        if (selected)
        {
            _helpLabel.text = Utils.XLAT("trial_details_title");
            _checkLabel.text = Utils.XLAT("trial_challenge_view_button");
        }
    }

    private void GotoLevelDialog()
    {
        // The level dialog opens inside the cloud-cover callback, after the cloud is poked, with
        // this tile's day.
        UIManager.inst.Cloud.CoverCloud(() =>
        {
            UIManager.inst.Cloud.PokeCloud(null);
            var para = new MerlinTrialsLevelDialog.Parameter();
            para.day = _elementData.day;
            UIManager.inst.OpenDlg("MerlinTrials/MelinTrialLevelDlg", para);
        });
    }

    public void OnDailyChestClick()
    {
        if (_elementData == null)
        {
            return;
        }

        // The reward row is looked up from the group and the current clear count. No popup opens
        // if either is missing.
        var completeNumber = MerlinTrialsHelper.inst.GetCompleteNumbers(_elementData.day);
        var group = ConfigManager.inst.DB_MerlinTrialsGroup.GetByDay(_elementData.day);
        MerlinTrialsMainInfo merlinMainInfo = null;
        if (group != null)
        {
            merlinMainInfo = ConfigManager.inst.DB_MerlinTrialsMain.GetByNumber(group.internalId, completeNumber);
        }
        if (merlinMainInfo != null)
        {
            UIManager.inst.OpenPopup("MerlinTrials/MerlinTrialsRewardPopup", new MerlinTrialsRewardPopup.Parameter
            {
                dayOfWeek = _elementData.day,
                challengeCount = completeNumber,
                merlinMainInfo = merlinMainInfo,
                onRewardClaimedSuccess = OnDailyRewardClaimed
            });
        }
    }

    /// <summary>
    /// Runs when the reward popup reports a successful claim, and hides the chest on this tile.
    /// </summary>
    private void OnDailyRewardClaimed()
    {
        NGUITools.SetActive(_dailyChest, false);
    }
}

/// <summary>
/// Built by the dialog for each tile. The day is 0 to 6, active marks today, rewardable shows the
/// chest, and the handler receives the day when the tile is selected.
/// </summary>
public class MerlinTrialElementData : IComponentData
{
    public int day;
    public bool active;
    public bool rewardable;
    public Action<int> onSelectHandler;
}
