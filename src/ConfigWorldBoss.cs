/*
 * Loads the world boss table into a string-keyed and an internal-id-keyed dictionary. Each boss
 * row exposes a localized name and description and a texture path built from its type. Both
 * GetData overloads return null for an unknown key. Clear drops both dictionaries, and BuildDB has
 * to run again before further lookups.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DB;

/// <summary>
/// One world boss row. Units and the two reward columns are parsed through their own types rather
/// than as plain values.
/// </summary>
public class WorldBossStaticInfo
{
    public const string IMAGE_ROOT_PATH = "Texture/Monster/";

    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string ID;

    [ConfigAttribute(Name = "dispear_time")]
    public int DispearTime;

    [ConfigAttribute(Name = "name")]
    public string Name;

    [ConfigAttribute(Name = "type")]
    public string Type;

    [ConfigAttribute(Name = "boss_level")]
    public int Level;

    [ConfigAttribute(Name = "stamina_cost")]
    public int StaminaCost;

    [ConfigAttribute(Name = "Units", CustomParse = true, CustomType = typeof(UnitGroup))]
    public UnitGroup TotalUnits;

    [ConfigAttribute(Name = "BaseRewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward BaseRewards;

    [ConfigAttribute(Name = "KillRewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward KillRewards;

    [ConfigAttribute(Name = "max_round")]
    public int MaxRound;

    [ConfigAttribute(Name = "description")]
    public string Desc;

    [ConfigAttribute(Name = "reward_display_name_1")]
    public string DisplayItemName_1;


    [ConfigAttribute(Name = "reward_display_image_1")]
    public string DisplayItemImage_1;

    [ConfigAttribute(Name = "reward_display_name_2")]
    public string DisplayItemName_2;


    [ConfigAttribute(Name = "reward_display_image_2")]
    public string DisplayItemImage_2;

    [ConfigAttribute(Name = "reward_display_name_3")]
    public string DisplayItemName_3;


    [ConfigAttribute(Name = "reward_display_image_3")]
    public string DisplayItemImage_3;

    [ConfigAttribute(Name = "reward_display_name_4")]
    public string DisplayItemName_4;


    [ConfigAttribute(Name = "reward_display_image_4")]
    public string DisplayItemImage_4;

    /// <summary>
    /// Returns an empty string when Desc is null or empty, and otherwise the localized text for
    /// that key; LocalName below does the same for Name.
    /// </summary>
    public string LocalDesc
    {
        get
        {
            if (string.IsNullOrEmpty(Desc))
            {
                return string.Empty;
            }
            return I2.Loc.ScriptLocalization.Get(Desc);
        }
    }
    public string LocalName
    {
        get
        {
            if (string.IsNullOrEmpty(Name))
            {
                return string.Empty;
            }
            return I2.Loc.ScriptLocalization.Get(Name);
        }
    }
    /// <summary>
    /// The type selects the texture, so type "orc" gives "Texture/Monster/orc".
    /// </summary>
    public string ImagePath
    {
        get
        {
            return IMAGE_ROOT_PATH + Type;
        }
    }
}

public class ConfigWorldBoss
{

    private Dictionary<string, WorldBossStaticInfo> m_WorldBossByUniqueId;

    private Dictionary<long, WorldBossStaticInfo> m_WorldBossByInternalId;

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        // Keys the rows by the "ID" field for string lookups and by internal id for the long
        // overload.
        parse.Parse<WorldBossStaticInfo, string>(res as Hashtable, "ID", out m_WorldBossByUniqueId, out m_WorldBossByInternalId);
    }

    public WorldBossStaticInfo GetData(long internalId)
    {
       
        WorldBossStaticInfo data = null;
        m_WorldBossByInternalId.TryGetValue(internalId, out data);
        return data;

    }

    public WorldBossStaticInfo GetData(string id)
    {
        WorldBossStaticInfo data = null;
        m_WorldBossByUniqueId.TryGetValue(id, out data);
        return data;
    }

    public void Clear()
    {
        if (m_WorldBossByUniqueId != null)
        {
            m_WorldBossByUniqueId.Clear();
            m_WorldBossByUniqueId = null;
        }

        if (m_WorldBossByInternalId != null)
        {
            m_WorldBossByInternalId.Clear();
            m_WorldBossByInternalId = null;
        }
    }
}
