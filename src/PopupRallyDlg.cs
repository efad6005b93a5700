/*
 * Shows one rally from the rally table and keeps it live. OnShow subscribes to the per-second tick
 * and to rally data changes; _listening guards this so the handlers are added once. OnHide and
 * OnDestroy both remove them through StopListening. Each change to this rally redraws the labels,
 * the join button and the slot list, and each tick redraws only the countdown and its slider. When
 * the rally is gone from the table, the dialog closes itself.
 */
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

/// <summary>
/// An attack rally ("RallyDlg"): who rallies against whom, the time left before it marches, the
/// troops gathered and one row per joined march; members who have not joined may join it.
/// </summary>
public class PopupRallyDlg : Dialog
{
    public class Parameter : DialogParameter
    {
        public long rallyId;
    }

    public UILabel ownerAllianceName;
    public UILabel ownerCityName;
    public UILabel targetAllianceName;
    public UILabel targetCityName;
    public UILabel troopsCount;
    public UISlider leftTimeSlider;
    public UILabel leftTimeText;
    public UIButton BT_Join;
    public UIScrollView scrollView;
    public UITable slotTable;
    public DefenseSlotBar orgSlot;

    /// <summary>
    /// A pool of slot rows cloned from orgSlot. It grows to the largest march count seen; unused
    /// rows are hidden, never destroyed.
    /// </summary>
    private readonly List<DefenseSlotBar> _slots = new List<DefenseSlotBar>();
    private long _rallyId;
    private bool _listening;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;
        // Without a parameter, the previous _rallyId is kept, so showing the dialog again shows
        // the same rally.
        if (param != null)
        {
            _rallyId = param.rallyId;
        }
        if (orgSlot != null)
        {
            orgSlot.gameObject.SetActive(false);
        }
        // Without this check, showing again while subscribed would add each handler a second time
        // and redraw twice per event.
        if (!_listening)
        {
            _listening = true;
            Oscillator.Instance.secondEvent += OnSecond;
            DBManager.inst.DB_Rally.onRallyDataChanged += OnRallyChanged;
        }
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        StopListening();
    }

    private void OnDestroy()
    {
        StopListening();
    }

    private void StopListening()
    {
        // Returns at once when not subscribed, so OnHide followed by OnDestroy removes the
        // handlers only once.
        if (!_listening)
        {
            return;
        }
        _listening = false;
        // During teardown the tick source or the rally table may already be gone, so each is
        // checked before unsubscribing.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
        if (DBManager.inst != null && DBManager.inst.DB_Rally != null)
        {
            DBManager.inst.DB_Rally.onRallyDataChanged -= OnRallyChanged;
        }
    }

    private void OnRallyChanged(long rallyId)
    {
        // Changes to other rallies, and changes while the dialog is hidden, are ignored.
        if (rallyId == _rallyId && IsShown)
        {
            UpdateUI();
        }
    }

    private void UpdateUI()
    {
        RallyData rally = DBManager.inst.DB_Rally.Get(_rallyId);
        if (rally == null)
        {
            // A rally no longer in the table closes the dialog instead of drawing empty fields.
            UIManager.inst.CloseDlg();
            return;
        }
        SetText(ownerAllianceName, AllianceName(rally.ownerAllianceId));
        SetText(ownerCityName, CityName(rally.ownerCityId));
        SetText(targetAllianceName, AllianceName(rally.targetAllianceId));
        SetText(targetCityName, CityName(rally.targetCityId));
        SetText(troopsCount, Utils.FormatThousands(rally.totalTroopsCount.ToString()));
        if (BT_Join != null)
        {
            // Join is offered only to a player who has not joined and is not the owner, and only
            // while the rally is in waitRallying.
            BT_Join.isEnabled = !rally.isJoined && rally.ownerUid != PlayerData.inst.uid && rally.state == RallyData.RallyState.waitRallying;
        }

        List<long> marchIds = new List<long>();
        // Only joined slots with a positive march id become rows, in the order the joined slots
        // enumerate.
        foreach (RallyData.SlotInfo slot in rally.slotsInfo_joined.Values)
        {
            if (slot != null && slot.marchId > 0)
            {
                marchIds.Add(slot.marchId);
            }
        }
        // Only the missing rows are cloned: with 3 rows and 5 marches, it clones two, named "103"
        // and "104".
        for (int i = _slots.Count; i < marchIds.Count && orgSlot != null; i++)
        {
            GameObject go = NGUITools.AddChild(slotTable.gameObject, orgSlot.gameObject);
            // The 100 offset gives three-digit names, so the alphabetical order of names matches
            // slot order while i is below 900.
            go.name = string.Format("{0}", 100 + i);
            _slots.Add(go.GetComponent<DefenseSlotBar>());
        }
        for (int i = 0; i < _slots.Count; i++)
        {
            bool used = i < marchIds.Count;
            _slots[i].gameObject.SetActive(used);
            if (used)
            {
                // The slot numbers shown are one-based: the first march is slot 1.
                _slots[i].Setup(i + 1, marchIds[i]);
            }
        }
        if (slotTable != null)
        {
            // Sets repositionNow, leaving the table to lay out its rows again.
            slotTable.repositionNow = true;
        }
        if (scrollView != null)
        {
            scrollView.ResetPosition();
        }
        // Draws the countdown right away instead of waiting for the next tick.
        OnSecond(NetServerTime.inst.ServerTimestamp);
    }

    private void OnSecond(int serverTime)
    {
        RallyData rally = DBManager.inst.DB_Rally.Get(_rallyId);
        if (rally == null)
        {
            return;
        }
        // Time left until the wait ends, clamped at 0 once that time has passed.
        long left = rally.waitTimeDuration.endTime - serverTime;
        if (left < 0)
        {
            left = 0;
        }
        SetText(leftTimeText, Utils.FormatTime((int)left, false, false, true));
        if (leftTimeSlider != null)
        {
            long duration = rally.waitTimeDuration.duration;
            // The slider fills as time runs out: a duration of 300 with 60 left gives 0.8. A zero
            // duration shows it full.
            leftTimeSlider.value = duration > 0 ? 1f - (float)left / duration : 1f;
        }
    }

    /// <summary>
    /// Joins the rally: the march screen aimed at the rally.
    /// </summary>
    public void OnJoinButtonClick()
    {
        RallyData rally = DBManager.inst.DB_Rally.Get(_rallyId);
        if (rally == null)
        {
            return;
        }
        // The march screen gets the rally's location and target, so the joining march is aimed at
        // the rally.
        UIManager.inst.OpenDlg("MarchAllocDlg", new MarchAllocDlg.Parameter
        {
            marchType = MarchAllocDlg.MarchType.joinRally,
            location = rally.location,
            rallyId = _rallyId,
            isRally = true,
            targetCityId = rally.targetCityId,
            targetUid = rally.targetUid
        }, true, true, true);
    }

    public void OnBackButtonClick()
    {
        UIManager.inst.BackToPreDlg();
    }

    public void OnCloseButtonClick()
    {
        UIManager.inst.CloseDlg();
    }

    private static string AllianceName(long allianceId)
    {
        // An id of 0, or one not found, gives an empty name.
        AllianceData alliance = allianceId > 0 ? DBManager.inst.DB_Alliance.Get(allianceId) : null;
        return alliance != null ? alliance.allianceFullName : string.Empty;
    }

    private static string CityName(long cityId)
    {
        CityData city = cityId > 0 ? DBManager.inst.DB_City.Get(cityId) : null;
        return city != null ? city.cityName : string.Empty;
    }

    private static void SetText(UILabel label, string text)
    {
        if (label != null)
        {
            // A null text clears the label.
            label.text = text ?? string.Empty;
        }
    }
}
