/*
 * Runs the chapel building. Selecting it plays a sound and opens the chapel main dialog. A
 * once-per-second oscillator tick shows a particle effect while the player's city chapel holds any
 * troops and removes it when the count is zero. The effect is created on demand and kept in vfx
 * until it is destroyed.
 */
using UI;
using UnityEngine;
using DB;

public class BuildingControllerChapel : BuildingControllerNew
{
    private const string CAN_NOT_TELEPORT = "toast_tower_mine_unable_to_go";
    private const string NOT_OPEN_TOAST = "toast_tower_stronghold_low";
    private const string VFX_PATH = "Prefab/VFX/fx_chapel";
    /// <summary>
    /// Effect copy parented to the building. It is null whenever no effect is shown, which is the
    /// state SetVFX and DeleteVFX test.
    /// </summary>
    private GameObject vfx;

    private bool shouldShowVfx;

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
        // The oscillator may already be gone at teardown, so the handler is removed only when it
        // is available.
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecond;      
    }

    private void HandleOnDataChanged(long obj)
    {
        CityTroopsInfo city = DBManager.inst.DB_City.Get(PlayerData.inst.cityId).chapelTroops;
        if (city.totalTroopsCount > 0)
        {
            shouldShowVfx = true;
        }
        else
        {
            shouldShowVfx = false;
        }
    }

    public void OnBuildingSelected()
    {
        AudioManager.Instance.StopAndPlaySound("sfx_kingdom_map_click_alliance_portal");
        UIManager.inst.OpenDlg("Chapel/ChapelMainDlg", null);
    }

    /// <summary>
    /// Polls every second instead of reacting to data events. A troop count of 5 keeps or creates
    /// the effect, and 0 destroys it. Repeated calls do nothing when the effect is already in the
    /// wanted state.
    /// </summary>
    void OnSecond(int time)
    {        
        CityTroopsInfo city = DBManager.inst.DB_City.Get(PlayerData.inst.cityId).chapelTroops;
        if (city.totalTroopsCount > 0)
        {
            shouldShowVfx = true;
        }
        else
        {
            shouldShowVfx = false;
        }

        if (shouldShowVfx)
        {
            SetVFX();
        }
        else
        {
            DeleteVFX();
        }        
    }

    /// <summary>
    /// If HandyLoad returns nothing, vfx stays null and the next tick tries again. Otherwise the
    /// prefab is replaced by its instance at the building's origin, at unit scale.
    /// </summary>
    private void SetVFX()
    {
        if (null == vfx)
        {
            vfx = AssetManager.Instance.HandyLoad(VFX_PATH, typeof(GameObject)) as GameObject;    // load vfx asset
            if (vfx)
            {
                vfx = GameObject.Instantiate(vfx);
                vfx.transform.parent = transform;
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
            vfx = null;
        }
    }
}
