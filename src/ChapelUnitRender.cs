/*
 * Init binds the row to a ChapelTroopInfo and starts the slider at its current count out of its
 * total. Each slider move writes the count back into that same object and tells onValueChanged, so
 * the owner reads the chosen amounts from the shared info. Dismiss asks for confirmation and then
 * sends this troop's whole total. onTroopDismissed fires only on success and only while the row
 * still exists.
 */
using System;
using UI;
using UnityEngine;

/// <summary>
/// One fallen troop row of the chapel: the unit, how many of its fallen are chosen to revive (the
/// slider writes into the shared ChapelTroopInfo) and a dismiss button that lets all of them go
/// after a confirmation ("city:chapelDismissSpirit").
/// </summary>
public class ChapelUnitRender : MonoBehaviour
{
    public Action<ChapelUnitRender> onValueChanged;
    public Action<ChapelUnitRender> onTroopDismissed;

    public Icon unitIcon;
    public StandardProgressBar progressBar;
    public UILabel totalCountLabel;
    public UIButton disMissBtn;

    private ChapelTroopInfo _info;
    private Unit_StatisticsInfo _unit;
    private bool _hooked;

    public ChapelTroopInfo Info
    {
        get { return _info; }
    }

    /// <summary>
    /// 0 when no progress bar is set.
    /// </summary>
    public long CurrenCount
    {
        get { return progressBar != null ? progressBar.CurrentCount : 0; }
    }

    public void Init(ChapelTroopInfo info)
    {
        _info = info;
        // A null info leaves the row's widgets showing what they showed before.
        if (info == null)
        {
            return;
        }
        _unit = ConfigManager.inst.DB_Unit_Statistics.GetData(info.ID);
        if (progressBar != null)
        {
            progressBar.Init(info.current, info.total);
            // _hooked keeps a re-Init of a reused row from subscribing twice, which would fire
            // onValueChanged twice per move.
            if (!_hooked)
            {
                progressBar.onValueChanged += OnProgressBarValueChange;
                _hooked = true;
            }
        }
        if (unitIcon != null && _unit != null)
        {
            // The icon texts are the localized troop name and the tier as a Roman numeral.
            unitIcon.FeedData(new IconData(_unit.Troop_ICON, new string[] { Utils.XLAT(_unit.Troop_Name_LOC_ID), Utils.GetRomaNumeralsBelowTen(_unit.Troop_Tier) }));
        }
        if (totalCountLabel != null)
        {
            totalCountLabel.text = "/" + info.total;
        }
    }

    private void OnProgressBarValueChange(long count)
    {
        if (_info != null)
        {
            _info.current = count;
        }
        if (onValueChanged != null)
        {
            onValueChanged(this);
        }
    }

    public void OnDismissBtnClick()
    {
        // Nothing to dismiss when the troop has none.
        if (_info == null || _info.total <= 0)
        {
            return;
        }
        DismissTroopConfirmPopup.Parameter param = new DismissTroopConfirmPopup.Parameter();
        param.titleKey = "barracks_uppercase_dismiss";
        param.contentKey = "dismiss_troops_question";
        param.okKey = "id_uppercase_yes";
        param.noKey = "id_uppercase_no";
        param.unit = _unit;
        param.okCallback = SendDismiss;
        UIManager.inst.OpenPopup("DismissTroopConfirmPopup", param);
    }

    private void SendDismiss()
    {
        // Sends a table of troop id to count, always the full total and never the slider value.
        MessageHub.inst.GetPortByAction("city:chapelDismissSpirit").SendRequest(
            Utils.Hash("troops", Utils.Hash(_info.ID, _info.total)),
            (bool ret, object data) =>
            {
                // this != null uses Unity's destroyed-object check, so a row removed while the
                // request was out is not reported.
                if (ret && this != null && onTroopDismissed != null)
                {
                    onTroopDismissed(this);
                }
            }, true);
    }

    public void Dispose()
    {
        if (unitIcon != null)
        {
            unitIcon.Dispose();
        }
    }
}
