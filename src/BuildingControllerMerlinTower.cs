/*
 * Controls the Merlin tower building. Tapping it plays a sound and requests user info; the
 * callback then opens the tower dialog or shows a toast, depending on whether the activity is on
 * and the tower is open. Once a second the tower state decides whether a VFX child object is
 * created or destroyed, and the vfx field holds that instance, or null.
 */
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class BuildingControllerMerlinTower : BuildingControllerNew
{
    private const string CAN_NOT_TELEPORT = "toast_tower_mine_unable_to_go";
    private const string NOT_OPEN_TOAST = "toast_tower_stronghold_low";
    private const string VFX_PATH = "Prefab/VFX/fx_merlin_tower_01";
    /// <summary>
    /// After SetVFX succeeds, this holds the instantiated child, not the loaded asset; it is null
    /// when no effect exists.
    /// </summary>
    private GameObject vfx;

    public override void InitBuilding()
    {
        base.InitBuilding();
        onBuildingSelected += OnBuildingSelected;

        Oscillator.Instance.secondEvent += OnSecond;
    }

    public override void Dispose()
    {
        base.Dispose();
        onBuildingSelected -= OnBuildingSelected;

        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    public void OnBuildingSelected()
    {
        AudioManager.Instance.StopAndPlaySound("sfx_kingdom_map_click_alliance_portal");
        // The outcome is decided in the callback, from payload state refreshed by this request.
        MerlinTowerPayload.Instance.SendGetUserInfoRequest(OnUserInfoRequestCallback);
    }
    private void OnUserInfoRequestCallback(bool ret, object data)
    {
        // The callback ignores its result flag and reads the payload's state directly.
        if (MerlinTowerPayload.Instance.IsActivityOn)
        {
            if (MerlinTowerPayload.Instance.TowerState == eMerlinTowerState.Open)
            {
                UIManager.inst.OpenDlg("MerlinTower/MerlinTowerDlg", null, true, true, true);               
            }
            else
            {
                // The required stronghold level goes into the toast as parameter "0".
                var keys = MerlinTowerPayload.Instance.OpenLevel.ToString();
                var para = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "0", keys }
                };
                var hint = ScriptLocalization.GetWithPara(NOT_OPEN_TOAST, para, true);
                UIManager.inst.toast.Show(hint, null, 3f, false);
            }
        }
        else
        {
            //直接NGUI弹出提示（已封盘）
            UIManager.inst.toast.Show(ScriptLocalization.Get(CAN_NOT_TELEPORT, true), null, 3f, false);
        }
    }


    private void OnSecond(int time)
    {
        if (MerlinTowerPayload.Instance.TowerState == eMerlinTowerState.Open)
        {
            SetVFX();
        }
        else
        {
            DeleteVFX();
        }
    }

    private void SetVFX()
    {
        // Creates the effect only once; later calls do nothing while the instance exists.
        if (null == vfx)
        {
            vfx = AssetManager.Instance.HandyLoad(VFX_PATH, typeof(GameObject)) as GameObject;
            // If the load returns nothing, vfx stays null and the next second tries again.
            if (vfx)
            {
                // Replaces the asset reference with its instance, parented to the tower at its
                // origin with unit scale.
                vfx = Instantiate(vfx);
                vfx.transform.parent = this.gameObject.transform;
                vfx.transform.localPosition = Vector3.zero;
                vfx.transform.localScale = Vector3.one;
            }
        }
        
    }

    private void DeleteVFX()
    {
        if (vfx != null)
        {
            Destroy(vfx);
            // Nulled after Destroy so SetVFX can recreate the effect.
            vfx = null;
        }
    }
}
