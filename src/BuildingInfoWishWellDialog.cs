/*
 * Shows the city's wish well building: its current level over a fixed 30, and the per-level yields
 * from the wish well table. OnShow looks up the building item and subscribes OnJobCompleted to the
 * job_complete port. OnHide removes that same handler, so the two calls must stay paired or the
 * handler outlives the dialog. A completed job of event type 30 or 31 on this building refreshes
 * the labels. The more-info button opens a popup for the building's current level.
 */
using System.Collections;
using I2.Loc;
using UI;
using UnityEngine;

public class BuildingInfoWishWellDialog : Dialog
{
    public UILabel m_Level;
    public UIWidget m_Pivot;
    public UILabel m_Food;
    public UILabel m_Wood;
    public UILabel m_Ore;
    public UILabel m_Silver;
    public UILabel m_Gem;

    /// <summary>
    /// Wish well building item looked up in OnShow; UpdateUI, OnJobCompleted and
    /// OnMoreInfoButtonPressed all read its level and id from it.
    /// </summary>
    private CityManager.BuildingItem m_BuildingItem;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        m_BuildingItem = CityManager.inst.GetBuildingFromType("wish_well");
        CitadelSystem.inst.FocusConstructionBuilding(BuildingController.mSelectedBuildingController.gameObject, m_Pivot);

        var port = MessageHub.inst.GetPortByAction("job_complete");
        port.AddEvent(OnJobCompleted);

        UpdateUI();
    }


    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        var port = MessageHub.inst.GetPortByAction("job_complete");
        port.RemoveEvent(OnJobCompleted);
    }

    public void OnMoreInfoButtonPressed()
    {
        // The config key is type and level joined by an underscore, so type wish_well at level 5
        // gives the key wish_well_5.
        string key = m_BuildingItem.mType + "_" + m_BuildingItem.mLevel;
        BuildingInfo info = ConfigManager.inst.DB_Building.GetData(key);

        BuildingInfoMoreInfoBasePopup.Parameter param = new BuildingInfoMoreInfoBasePopup.Parameter();
        param.info = info;

        UIManager.inst.OpenPopup("BuildingInfo/BuildingInfoMoreInfoBasePopup", param);
    }

    private void OnJobCompleted(object result)
    {
        Hashtable data = result as Hashtable;
        int eventType;
        // A payload that is not a Hashtable, lacks event_type or holds a non-numeric event_type is
        // ignored.
        if (data != null && data.ContainsKey("event_type") && int.TryParse(data["event_type"].ToString(), out eventType))
        {
            if (eventType == 30 || eventType == 31)
            {
                long buildingId = Utils.TryParseLong(data, "building_id");
                // Jobs on other buildings pass the type check but are dropped here, so only this
                // building triggers a refresh.
                if (buildingId == m_BuildingItem.mID)
                {
                    UpdateUI();
                }
            }
        }
    }

    private void UpdateUI()
    {
		m_Level.text = string.Format("{0}/{1}", m_BuildingItem.mLevel, 30);
        
        // Yields are looked up by the item's current level, so a refresh after an upgrade shows
        // the new level's values.
        WishWellData wishWellData = ConfigManager.inst.DB_WishWell.GetWishWellDataByLevel(m_BuildingItem.mLevel);
        m_Food.text = string.Format("{0}: {1}", ScriptLocalization.Get("wish_well_food"), wishWellData.Food);
        m_Wood.text = string.Format("{0}: {1}", ScriptLocalization.Get("wish_well_wood"), wishWellData.Wood);
        m_Ore.text = string.Format("{0}: {1}", ScriptLocalization.Get("wish_well_ore"), wishWellData.Ore);
        m_Silver.text = string.Format("{0}: {1}", ScriptLocalization.Get("wish_well_silver"), wishWellData.Silver);
        m_Gem.text = string.Format("{0}: {1}", ScriptLocalization.Get("wish_well_free_wishes"), wishWellData.FreeGem);
    }
}
