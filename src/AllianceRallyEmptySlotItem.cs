using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// Slot body shown when a rally slot holds no march: open slots offer to join the rally, locked ones
/// show the lock. Lock and UnLock switch between the two content roots.
/// </summary>
public class AllianceRallyEmptySlotItem : MonoBehaviour
{
    public GameObject lockContent;
    public GameObject unlockContent;
    public UIButton joinBt;

    private RallyInfoData _data;

    public void SetData(RallyInfoData data)
    {
        _data = data;
        Refresh();
    }

    public void Lock()
    {
        NGUITools.SetActive(lockContent, true);
        NGUITools.SetActive(unlockContent, false);
    }

    public void UnLock()
    {
        NGUITools.SetActive(lockContent, false);
        NGUITools.SetActive(unlockContent, true);
        Refresh();
    }

    /// <summary>
    /// The join button shows while the player has not joined this rally yet.
    /// </summary>
    public void Refresh()
    {
        if (joinBt != null)
        {
            NGUITools.SetActive(joinBt.gameObject, _data != null && !_data.IsJoined);
        }
    }

    /// <summary>
    /// Joins the rally (or reinforces its target): the march screen with the rally's march type,
    /// place and room for troops.
    /// </summary>
    public void Join()
    {
        if (_data == null)
        {
            return;
        }
        if (_data.IsJoined)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_rally_already_joined_tip", true), null);
            return;
        }
        UIManager.inst.OpenDlg("MarchAllocDlg", new MarchAllocDlg.Parameter
        {
            location = _data.ReinforceLocation,
            marchType = _data.ReinforceMarchType,
            rallyId = _data.DataID,
            targetCityId = _data.TargetCityID,
            desTroopCount = _data.DesTroopCount
        }, true, true, true);
    }

    public void OnLockClickHandler()
    {
        UIManager.inst.toast.Show(ScriptLocalization.Get("toast_rally_slot_lock_tip", true), null);
    }
}
