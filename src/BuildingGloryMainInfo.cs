/*
 * Holds one row of the building glory table and adds properties derived from other tables reached
 * through ConfigManager.inst. ConfigParse fills the fields tagged with a ConfigAttribute column
 * name. ReqItemCount passes the raw material count through the benefit calculator.
 * NextBuildingGloryMainInfo follows nextId back into the glory table. The building properties look
 * up reqBuildingId in the building table, and BuildingGloryMaxLevel scans every loaded glory row.
 * These properties only give useful results once the glory and building tables are built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingGloryMainInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;

    [ConfigAttribute(Name = "group_id")]
    public long groupId;

    [ConfigAttribute(Name = "req_buildings_id")]
    public long reqBuildingId;

    [ConfigAttribute(Name = "next_id")]
    public long nextId;

    [ConfigAttribute(Name = "level")]
    public int level;

    [ConfigAttribute(Name = "power")]
    public long power;

    [ConfigAttribute(Name = "req_item_id")]
    public long reqItemId;

    [ConfigAttribute(Name = "req_item_value")]
    public int reqItemCount;

    [ConfigAttribute(Name = "link_iap_package_group_id")]
    public long iapPackageId;

    [ConfigAttribute(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]
    public Benefits benefits;

    public int ReqItemCount
    {
        get
        {
            // The configured count goes through the "calc_building_glory_material_1_cost_decrease"
            // benefit. The cast to int truncates, so 7.8 becomes 7, and any result at or below 0
            // is returned as 0, so a large discount never gives a negative cost.
            float value = reqItemCount;
            int costedValue = (int)ConfigManager.inst.DB_BenefitCalc.GetFinalData(value, "calc_building_glory_material_1_cost_decrease");
            return (costedValue <= 0) ? 0 : costedValue;
        }
    }

    public bool IsMaxGlory
    {
        get
        {
            // A nextId of 0 or below marks the last tier.
            return nextId > 0L ? false : true;
        }
    }

    public BuildingGloryMainInfo NextBuildingGloryMainInfo
    {
        get
        {
            // nextId is used as an internal id key, so the result is null when no row has that
            // internal id.
            return ConfigManager.inst.DB_BuildingGloryMain.Get(nextId);
        }
    }

    public long ReqBuildingId
    {
        get
        {
            return reqBuildingId;
        }
    }

    public int ReqBuildingMinLevel
    {
        get
        {
            BuildingInfo building = ConfigManager.inst.DB_Building.GetData(ReqBuildingId);
            if (building != null)
                return building.Building_Lvl;
            // Falls back to level 1 when the required building row is not found.
            return 1;
        }
    }

    public string BuildingType
    {
        get
        {
            BuildingInfo building = ConfigManager.inst.DB_Building.GetData(ReqBuildingId);
            if (building != null)
                return building.Type;
            // Rows whose required building is not found all report this empty type, so
            // BuildingGloryMaxLevel groups them together.
            return string.Empty;
        }
    }

    public int BuildingGloryMaxLevel
    {
        get
        {
            int maxLevel = 0;
            List<BuildingGloryMainInfo> listMainInfo = ConfigManager.inst.DB_BuildingGloryMain.GetBuildingGloryMainInfoList();
            if (listMainInfo != null)
            {
                // Each comparison re-reads BuildingType on both sides, which costs two building
                // lookups per glory row.
                listMainInfo = listMainInfo.FindAll((BuildingGloryMainInfo x) =>
                {
                    return x.BuildingType == BuildingType;
                });
                if (listMainInfo != null)
                {
                    for (int i = 0; i < listMainInfo.Count; ++i)
                    {
                        if (maxLevel < listMainInfo[i].level)
                        {
                            maxLevel = listMainInfo[i].level;
                        }
                    }
                }
            }

            // Highest level among rows of the same building type. It is 0 when the list is null or
            // no matching level is positive.
            return maxLevel;
        }
    }
}
