/*
 * Holds per-level magic tower configuration keyed by ID and by internalId. GetDataWithLevel finds
 * a row by scanning for its level, and ConfigMagicTowerShop.GetWithLayer relies on that lookup.
 * Each row links to a monster row through TowerMonsterId, using the monster table's long overload.
 * ModelPath and IconPath come from that monster row, while MineImagePath builds a prefab path from
 * the row's own icon name.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

#region Info
public class MagicTowerMainInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "level")]
    public int Level;
    [Config(Name = "monster_id")]    
    public long TowerMonsterId;
    [Config(Name = "name")]    
    public string name;
    [Config(Name = "magic")]    
    public int Magic;
    [Config(Name = "mine_level")]    
    public int MineLevel;
    [Config(Name = "novice_protection")]    
    public int NoviceProtection;
    /// <summary>
    /// The Config attribute name binds each column, so several C# names differ from their columns:
    /// output fills Speed, acquisition_time fills GratherTime, and detained_time fills StayTime.
    /// </summary>
    [Config(Name = "output")]    
    public int Speed;
    [Config(Name = "acquisition_time")]    
    public int GratherTime;
    [Config(Name = "detained_time")]    
    public int StayTime;
    [Config(Name = "player_unit_id")]    
    public long PlayerUnitId;
    [Config(Name = "magic_tower_icon")]    
    public string MineImage;
    [Config(Name = "rescue_ratio")]
    public float rescueRatio;

    public string MineImagePath
    {
        get 
        {
            // An empty icon logs an error and writes the fallback name into MineImage. Because the
            // fallback is stored, the error appears once per row and later reads use the fallback.
            if(string.IsNullOrEmpty(MineImage))
            {
                Logger.Error("magic_tower_icon is empty");
                MineImage = "tex_crystalore_meilin_01";
            }
            // An icon "abc" gives "Prefab/MerlinTower/Text/abc".
            return string.Format("Prefab/MerlinTower/Text/{0}", MineImage);
        }
    }
    
    public string ModelPath
    {
        get 
        {
            // Returns an empty string when no monster row matches or when the monster has no
            // model.
            MagicTowerMonsterInfo info = ConfigManager.inst.DB_MagicTowerMonster.GetData(TowerMonsterId);
            if(null != info && !string.IsNullOrEmpty(info.Model))
                return  "Prefab/MerlinTower/Monster/" + info.Model;
            
            return string.Empty;
        }
    }
    
    public string IconPath
    {
        get 
        {
            MagicTowerMonsterInfo info = ConfigManager.inst.DB_MagicTowerMonster.GetData(TowerMonsterId);
            // Only a missing monster returns empty. A monster with an empty Icon still yields the
            // bare "Texture/MerlinTower/" prefix.
            if(null != info)
                return "Texture/MerlinTower/" + info.Icon;
            
            return string.Empty;
        }
    }
}
#endregion

#region Config
public class ConfigMagicTowerMain
{
    private Dictionary<string, MagicTowerMainInfo> datas;
    private Dictionary<long, MagicTowerMainInfo> dicByUniqueId;

    private ConfigParse parse = new ConfigParse();

    private List<int> _costItems;

    public void BuildDB(object res)
    {
        parse.Parse<MagicTowerMainInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    private int SortDelegate(ItemStaticInfo a, ItemStaticInfo b)
    {
        return a.Priority.CompareTo(b.Priority);
    }

    public MagicTowerMainInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
            return datas[id];
        return null;
    }

    public MagicTowerMainInfo GetData(long internalId)
    {
        if (dicByUniqueId.ContainsKey(internalId))
            return dicByUniqueId[internalId];
        
        return null;
    }
    /// <summary>
    /// A level of 0 or below returns null without scanning. Otherwise this returns the first row
    /// with that Level in dictionary enumeration order, or null if none has it. That order is
    /// unspecified, so duplicate levels give any one of them.
    /// </summary>
    public MagicTowerMainInfo GetDataWithLevel(int level)
    {
        MagicTowerMainInfo info = null;
        if(level > 0)
        {
            foreach(var pair in datas)
            {
                if(pair.Value.Level == level)
                {
                    info = pair.Value;
                    break;
                }
            }
        }

        return info;
    }

    /// <summary>
    /// Sets both dictionaries to null. GetData and GetDataWithLevel then throw until BuildDB runs
    /// again.
    /// </summary>
    public void Clear()
    {
        if (null != datas)
        {
            datas.Clear();
            datas = null;
        }

        if (null != dicByUniqueId)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }
}
#endregion
