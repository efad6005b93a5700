/*
 * Loads the kingdom list from the server, keeps only the active kingdoms, and gives each one a
 * cell on a square grid for the world map. Initialize sends the "Map:loadWorldMap" request.
 * ResolveHash turns each returned table into a WonderData, then GenerateWonderPosition pairs index
 * i of Wonderlist with index i of WonderPosList and raises onDataInitFinished. Listeners must
 * subscribe before the response arrives.
 */
using UnityEngine;
using KingdomMap;

namespace KingdomMap
{
/// <summary>
/// World data.
/// </summary>
public class WonderData
{
    public long kid;
    public string kingName;
    public long kingdomColonizedBy;
    public string wonderIcon;
    public string wonderName;
    public long wonderFlag;
    public string createTime;
    public string languageGroup;
    public bool migrationIsFull;
    public long ishot = 1;

    public string GroupName
    {
        get
        {
            // Returns null when no group string was received. Otherwise UpdateData fills
            // groupIndex, which starts at 0, from the string. That index picks a key from the
            // kingdom config's languageGroupKeys, and the key is then localized.
            if (!string.IsNullOrEmpty(languageGroup))
            {
                int groupIndex = 0;
                DB.DatabaseTools.UpdateData(languageGroup, ref groupIndex);
                return Utils.XLAT(ConfigManager.inst.DB_KingdomConfig.languageGroupKeys[groupIndex]);
            }

            return null;
        }
    }

    public string FlagIconPath
    {
        get
        {
            return Utils.GetFlagIconPath(wonderFlag);
        }
    }
}
}

/// <summary>
/// World data.
/// </summary>
public class WorldMapData
{
    public System.Action onDataInitFinished;

    /// <summary>
    /// Private, so the only instance comes from Instance, which creates it on first access; every
    /// caller shares the same lists.
    /// </summary>
    private WorldMapData()
    {

    }

    private static WorldMapData m_Instance = null;
    private System.Collections.Generic.List<WonderData> wonderlist = new System.Collections.Generic.List<WonderData>();
    private System.Collections.Generic.List<UnityEngine.Vector2> wonderPosList = new System.Collections.Generic.List<UnityEngine.Vector2>();
    /// <summary>
    /// Maps each unit step to the step a quarter turn clockwise: right to down, down to left, left
    /// to up, up to right. WorldMap also reads it to find a tile's inner-ring neighbour.
    /// </summary>
    public System.Collections.Generic.Dictionary<UnityEngine.Vector2, UnityEngine.Vector2> dirMap = new System.Collections.Generic.Dictionary<UnityEngine.Vector2, UnityEngine.Vector2>();

    public System.Collections.Generic.List<WonderData> Wonderlist
    {
        get { return wonderlist; }
    }

    public System.Collections.Generic.List<UnityEngine.Vector2> WonderPosList
    {
        get { return wonderPosList; }
    }

    public static WorldMapData Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new WorldMapData();
            }
            return m_Instance;
        }
    }

    public void Initialize()
    {
        MessageHub.inst.GetPortByAction("Map:loadWorldMap").SendRequest(null, ResolveHash, true);
    }

    public void Dispose()
    {

    }

    void ResolveHash(bool ret, object ht)
    {
        // A response that is not a list leaves kingdomList null. The loop is then skipped and the
        // list stays empty, but positions are still generated and the finish event still fires.
        System.Collections.ArrayList kingdomList = ht as System.Collections.ArrayList;
        wonderlist.Clear();
        for (int i = 0; kingdomList != null && i < kingdomList.Count; ++i)
        {
            WonderData data = new WonderData();
            System.Collections.Hashtable kingdomInfo = kingdomList[i] as System.Collections.Hashtable;
            DB.DatabaseTools.UpdateData(kingdomInfo, "k", ref data.kid);
            DB.DatabaseTools.UpdateData(kingdomInfo, "king_username", ref data.kingName);
            DB.DatabaseTools.UpdateData(kingdomInfo, "language_group", ref data.languageGroup);
            DB.DatabaseTools.UpdateData(kingdomInfo, "portrait", ref data.wonderIcon);
            DB.DatabaseTools.UpdateData(kingdomInfo, "hot", ref data.ishot);
            DB.DatabaseTools.UpdateData(kingdomInfo, "name", ref data.wonderName);
            DB.DatabaseTools.UpdateData(kingdomInfo, "flag", ref data.wonderFlag);
            DB.DatabaseTools.UpdateData(kingdomInfo, "colonized_by", ref data.kingdomColonizedBy);
            DB.DatabaseTools.UpdateData(kingdomInfo, "migrate_is_full", ref data.migrationIsFull);
            // List positions follow only the active kingdoms, in response order.
            if(PVPMapData.MapData.IsKingdomActive(data.kid))
                wonderlist.Add(data);
        }
        GenerateWonderPosition();
    }

    public void GenerateWonderPosition()
    {
        Vector2 left = new Vector2(-1, 0);
        Vector2 up = new Vector2(0, 1);
        Vector2 right = new Vector2(1, 0);
        Vector2 down = new Vector2(0, -1);
        dirMap.Clear();
        dirMap.Add(left, up);
        dirMap.Add(up, right);
        dirMap.Add(right, down);
        dirMap.Add(down, left);

        // The walk starts at the origin heading right. prevDir holds the last placed cell and
        // prevMove the current heading.
        Vector2 curPos = Vector2.zero;
        Vector2 dir = right;
        Vector2 prevDir = curPos;
        Vector2 prevMove = dir;
        wonderPosList.Clear();
        wonderPosList.Add(curPos);
        // Traces a clockwise square spiral: (0,0), (1,0), (1,-1), (0,-1), (-1,-1), (-1,0), (-1,1),
        // (0,1), (1,1), (2,1). After each step the heading turns only if the cell past the turn is
        // free and is not the origin. At (1,1) the turn would reach (1,0), so the walk keeps going
        // right. Index 0 is always (0,0), even with no kingdoms.
        for (int i = 1; i < wonderlist.Count; i++)
        {
            Vector2 gridPos = prevDir + prevMove;
            // An occupied cell is shifted one cell to the right.
            if (wonderPosList.Contains(gridPos))
            {
                gridPos = gridPos + right;
            }
            wonderPosList.Add(gridPos);
            prevDir = gridPos;
            Vector2 nextMove = dirMap[prevMove];
            Vector2 nextGridPos = gridPos + nextMove;
            if (nextGridPos != Vector2.zero && !wonderPosList.Contains(nextGridPos))
            {
                prevMove = nextMove;
            }
        }
        if (onDataInitFinished != null)
        {
            onDataInitFinished.Invoke();
        }
    }

    /// <summary>
    /// Linear search by kid. Returns false for any id not in the list, including kingdoms dropped
    /// as inactive.
    /// </summary>
    public bool CheckKingdomFull(long worldID)
    {
        for(int i = 0; i < wonderlist.Count; ++i)
        {
            WonderData data = wonderlist[i];
            if(data.kid == worldID)
            {
                return data.migrationIsFull;
            }
        }
        return false;
    }

}
