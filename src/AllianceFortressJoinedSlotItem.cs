/*
 * One troop slot of a fortress. SetData stores the march and rally ids, fills the owner's name and
 * portrait and the troop count, then runs CheckLeader and Refresh. Every method reads the march
 * again from the march table by _marchId, so it shows the march's current state. OnClickHandler
 * toggles the details of an occupied slot; Clear resets the slot for reuse and releases the
 * portrait texture.
 */
using System;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// An occupied troop slot of an alliance fortress: the march's owner, its troops and its march
/// progress; a tap opens the details, where the march's owner or an R4/R5 of the alliance can send
/// the troops home ("Alliance:sendFortressTroopsBack").
/// </summary>
public class AllianceFortressJoinedSlotItem : MonoBehaviour
{
    public UITexture playerIcon;
    public UILabel playerName;
    public UILabel troopsCount;
    public UIProgressBar progressBar;
    public UILabel progressLabel;
    public GameObject OpenContent;
    public UIButton sendBackBt;
    public GameObject leaderFlag;

    /// <summary>
    /// Called after every toggle of the details, so the owner can react to the changed slot.
    /// </summary>
    public Action OnOpenCallBackDelegate;

    /// <summary>
    /// Whether the slot is closed to more troops; an empty slot then explains the limit.
    /// </summary>
    public bool isLock = true;

    /// <summary>
    /// 0 means the slot is empty; every method then skips the march lookup.
    /// </summary>
    private long _marchId;
    private string _rallyId = string.Empty;
    private bool _isOpen;

    public long MarchId
    {
        get { return _marchId; }
    }

    public void SetData(long marchId, string rallyId)
    {
        _marchId = marchId;
        // A null rally id is stored as empty, so the send-back request always carries a string.
        _rallyId = rallyId ?? string.Empty;
        _isOpen = false;
        NGUITools.SetActive(OpenContent, false);
        MarchData march = DBManager.inst.DB_March.Get(marchId);
        // For an unknown march, only the ids and the closed details are set; the labels are not
        // touched.
        if (march == null)
        {
            return;
        }
        if (troopsCount != null)
        {
            troopsCount.text = Utils.FormatThousands(march.troopsInfo.totalCount.ToString());
        }
        UserData user = DBManager.inst.DB_User.Get(march.ownerUid);
        if (user != null)
        {
            if (playerName != null)
            {
                playerName.text = user.userName;
            }
            if (playerIcon != null)
            {
                CustomIconLoader.Instance.requestCustomIcon(playerIcon, UserData.GetPortraitIconPath(user.portrait), user.Icon);
                LordTitlePayload.Instance.ApplyUserAvator(playerIcon, user.LordTitle);
            }
        }
        CheckLeader();
        Refresh();
    }

    /// <summary>
    /// The send-back button shows for the march's owner and for the alliance's R4 and R5; the flag
    /// marks the player's own march.
    /// </summary>
    public void CheckLeader()
    {
        MarchData march = _marchId > 0 ? DBManager.inst.DB_March.Get(_marchId) : null;
        bool own = march != null && march.ownerUid == PlayerData.inst.uid;
        // The R4/R5 check is about the viewing player's rank, so a leader sees the button on every
        // march.
        bool leader = Utils.IsR4Member() || Utils.IsR5Member();
        if (sendBackBt != null)
        {
            // The button needs an existing march, and then either the player's own march or leader
            // rank.
            NGUITools.SetActive(sendBackBt.gameObject, march != null && (own || leader));
        }
        if (leaderFlag != null)
        {
            NGUITools.SetActive(leaderFlag, own);
        }
    }

    /// <summary>
    /// The march's progress towards the fortress, or its arrival.
    /// </summary>
    public void Refresh()
    {
        MarchData march = _marchId > 0 ? DBManager.inst.DB_March.Get(_marchId) : null;
        if (march == null)
        {
            return;
        }
        JobHandle job = JobManager.Instance.GetJob(march.jobId);
        // Progress shows only while the march's job is running and the march is marching; every
        // other case counts as arrived.
        if (job != null && !job.IsFinished() && march.state == MarchData.MarchState.marching)
        {
            long duration = job.Duration();
            long left = job.LeftTime();
            if (progressBar != null)
            {
                // Example: duration 600 and 150 left give 0.75. A duration of 0 gives a full bar
                // instead of dividing by zero.
                progressBar.value = duration > 0 ? 1f - (float)left / duration : 1f;
            }
            if (progressLabel != null)
            {
                progressLabel.text = Utils.FormatTime((int)left, false, false, true);
            }
        }
        else
        {
            if (progressBar != null)
            {
                progressBar.value = 1f;
            }
            if (progressLabel != null)
            {
                progressLabel.text = ScriptLocalization.Get("alliance_fort_status_arrived", true);
            }
        }
    }

    public void OnClickHandler()
    {
        // A tap on an empty slot shows the lock toast only when isLock is set; otherwise it does
        // nothing.
        if (_marchId <= 0)
        {
            if (isLock)
            {
                UIManager.inst.toast.Show(ScriptLocalization.Get("toast_rally_slot_lock_tip", true), null);
            }
            return;
        }
        _isOpen = !_isOpen;
        NGUITools.SetActive(OpenContent, _isOpen);
        // The rank can change while the slot is shown, so the button is checked again on each
        // toggle.
        CheckLeader();
        if (OnOpenCallBackDelegate != null)
        {
            OnOpenCallBackDelegate();
        }
    }

    /// <summary>
    /// Sends the march home after a confirmation.
    /// </summary>
    public void OnSendBackClick()
    {
        MarchData march = _marchId > 0 ? DBManager.inst.DB_March.Get(_marchId) : null;
        if (march == null)
        {
            return;
        }
        // The march id is copied, so the confirm sends the march tapped even if the slot is reused
        // meanwhile; _rallyId is read only on confirm.
        long marchId = _marchId;
        UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter
        {
            title = ScriptLocalization.Get("alliance_fort_send_back_title", true),
            description = ScriptLocalization.Get("alliance_fort_send_back_description", true),
            leftButtonText = ScriptLocalization.Get("id_uppercase_cancel", true),
            rightButtonText = ScriptLocalization.Get("id_uppercase_confirm", true),
            rightButtonClickEvent = () =>
            {
                // The request has no callback; the slot changes only when SetData or Refresh runs
                // again.
                MessageHub.inst.GetPortByAction("Alliance:sendFortressTroopsBack").SendRequest(
                    Utils.Hash("alliance_id", PlayerData.inst.allianceId, "march_id", marchId, "rally_id", _rallyId), null, true);
            }
        });
    }

    public void Clear()
    {
        // _rallyId and the labels stay as they were; the next SetData overwrites them.
        _marchId = 0;
        _isOpen = false;
        OnOpenCallBackDelegate = null;
        NGUITools.SetActive(OpenContent, false);
        if (playerIcon != null)
        {
            BuilderFactory.Instance.Release(playerIcon);
        }
    }
}
