using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UI;
using UnityEngine;

/// <summary>
/// Carries out the "go there" links of quests, tips and chat: a link is a LinkerPara whose
/// classname names one of the LP* classes (LinkPara.cs) and whose content is that class as JSON.
/// City links select and focus a building or open its build/upgrade screen; map links move the
/// world map to a tile, march or block; dialog links open a dialog. Links can leave a guide hint
/// (a pointer object) on the thing to tap.
/// </summary>
public class LinkerHub
{
    /// <summary>Prefab of the pointer shown on the thing a link leads to.</summary>
    const string HINT_PREFAB = "Prefab/Guide/LinkerHint";

    private static LinkerHub _instance;

    public static LinkerHub Instance
    {
        get
        {
            if (_instance == null)
                _instance = new LinkerHub();
            return _instance;
        }
    }

    /// <summary>Set when the next screen opened should point at its guided button (then cleared there).</summary>
    public bool NeedGuide;

    private readonly Dictionary<Transform, GameObject> _hints = new Dictionary<Transform, GameObject>();

    /// <summary>Whether a guide hint is showing.</summary>
    public bool IsRunning()
    {
        foreach (KeyValuePair<Transform, GameObject> hint in _hints)
            if (hint.Key != null && hint.Value != null)
                return true;
        return false;
    }

    /// <summary>Ends what the last link left: its guide flag and hints.</summary>
    public void Init()
    {
        NeedGuide = false;
        foreach (Transform target in new List<Transform>(_hints.Keys))
            DisposeHint(target);
    }

    /// <summary>Carries out a link given as LinkerPara JSON; a link that cannot be read is logged and dropped.</summary>
    public void Distribute(string json)
    {
        if (string.IsNullOrEmpty(json))
            return;
        try
        {
            LinkerPara para = JsonConvert.DeserializeObject<LinkerPara>(json);
            Type type = para != null && !string.IsNullOrEmpty(para.classname) ? Type.GetType(para.classname) : null;
            if (type == null || !typeof(LPBase).IsAssignableFrom(type))
            {
                D.warn("LinkerHub: unknown link {0}", json);
                return;
            }
            LPBase link = (LPBase)JsonConvert.DeserializeObject(string.IsNullOrEmpty(para.content) ? "{}" : para.content, type);
            Run(link);
        }
        catch (JsonException e)
        {
            D.warn("LinkerHub: bad link {0}: {1}", json, e.Message);
        }
    }

    void Run(LPBase link)
    {
        if (link is LPTile) LHGotoTile((LPTile)link);
        else if (link is LPTroop) LHGotoTroop((LPTroop)link);
        else if (link is LPDialog) OpenDialog((LPDialog)link);
        else if (link is LPBuild) OpenConstruction(((LPBuild)link).zone, ((LPBuild)link).buildingType);
        else if (link is LPFocusPlot) OpenConstruction(((LPFocusPlot)link).Zone, ((LPFocusPlot)link).buildingType);
        else if (link is LPFocusBuilding) FocusBuilding(((LPFocusBuilding)link).buildingType);
        else if (link is LPFocusConstantBuilding) FocusBuilding(((LPFocusConstantBuilding)link).buildingType);
        else if (link is LPFocusSpecificBuilding) FocusSpecificBuilding(((LPFocusSpecificBuilding)link).id);
        else if (link is LPUpgrade) OpenUpgrade((LPUpgrade)link);
        else if (link is LPFocusBlock) FocusBlock(((LPFocusBlock)link).blockid);
        else if (link is LPFocusButton) PointAt(((LPFocusButton)link).buttonName);
        else if (link is LPFocusGeneric) PointAt(((LPFocusGeneric)link).targetName);
    }

    /// <summary>Shows the world map at the tile (kingdom k), selecting it when circle is set.</summary>
    public void LHGotoTile(LPTile tile)
    {
        Coordinate location = new Coordinate(tile.k, tile.x, tile.y);
        EnterMode(GameEngine.GameMode.PVPMode);
        PVPSystem.Instance.Map.GotoLocation(location, tile.circle);
    }

    /// <summary>Shows the world map where the march is headed (where it comes back to once returning).</summary>
    public void LHGotoTroop(LPTroop troop)
    {
        DB.MarchData march = DB.DBManager.inst.DB_March.Get(troop.marchId);
        if (march == null)
            return;
        Coordinate location = march.IsReturn ? march.endLocation : march.targetLocation;
        LHGotoTile(new LPTile { k = location.K, x = location.X, y = location.Y });
    }

    /// <summary>Shows a pointer on the target (direction 0 points down at it); one per target.</summary>
    public void MountHint(Transform target, int direction = 0, string text = null)
    {
        if (target == null)
            return;
        DisposeHint(target);
        GameObject prefab = Resources.Load(HINT_PREFAB) as GameObject;
        if (prefab == null)
            return;
        GameObject hint = UnityEngine.Object.Instantiate(prefab);
        hint.name = "LinkerHint";
        hint.transform.parent = target;
        hint.transform.localPosition = Vector3.zero;
        hint.transform.localRotation = Quaternion.Euler(0f, 0f, direction * 90f);
        hint.transform.localScale = Vector3.one;
        Utils.SetLayer(hint, target.gameObject.layer);
        UILabel label = hint.GetComponentInChildren<UILabel>();
        if (label != null && text != null)
            label.text = text;
        hint.SetActive(true);
        _hints[target] = hint;
    }

    /// <summary>Removes the pointer on the target, if any.</summary>
    public void DisposeHint(Transform target)
    {
        GameObject hint;
        if (target == null || !_hints.TryGetValue(target, out hint))
            return;
        _hints.Remove(target);
        if (hint != null)
            UnityEngine.Object.Destroy(hint);
    }

    static void EnterMode(GameEngine.GameMode mode)
    {
        if (GameEngine.Instance.CurrentGameMode != mode)
            GameEngine.Instance.CurrentGameMode = mode;
    }

    void OpenDialog(LPDialog link)
    {
        UIControler.UIParameter param = null;
        Type paramType = string.IsNullOrEmpty(link.dParaClassName) ? null : Type.GetType(link.dParaClassName);
        if (paramType != null)
            param = JsonConvert.DeserializeObject(string.IsNullOrEmpty(link.dPara) ? "{}" : link.dPara, paramType) as UIControler.UIParameter;
        UIManager.inst.OpenDlg(link.dType, param, true, true, true);
    }

    void OpenConstruction(int zone, string buildingType)
    {
        EnterMode(GameEngine.GameMode.CityMode);
        UIManager.inst.OpenDlg("Construction/ConstructionSelectDlg",
            new ConstructionSelectDlg.Parameter { zone = zone, buildingType = buildingType }, true, true, true);
    }

    void FocusBuilding(string buildingType)
    {
        EnterMode(GameEngine.GameMode.CityMode);
        Focus(CitadelSystem.inst.GetBuildingByType(buildingType));
    }

    void FocusSpecificBuilding(long buildingId)
    {
        EnterMode(GameEngine.GameMode.CityMode);
        foreach (BuildingController building in UnityEngine.Object.FindObjectsOfType<BuildingController>())
        {
            if (building.mBuildingItem != null && building.mBuildingItem.mID == buildingId)
            {
                Focus(building);
                return;
            }
        }
    }

    /// <summary>Closes the dialogs over the city, selects the building, brings it to the middle of the city view and points at it.</summary>
    void Focus(BuildingController building)
    {
        if (building == null)
            return;
        UIManager.inst.CloseDlg();
        UIManager.inst.cityCamera.FocusTarget(building.transform, CityCamera.FocusMode.Center);
        building.OnClick();
        NeedGuide = true;
        MountHint(building.transform);
    }

    void OpenUpgrade(LPUpgrade link)
    {
        EnterMode(GameEngine.GameMode.CityMode);
        BuildingController building = CitadelSystem.inst.GetBuildingByType(link.buildingType);
        UIManager.inst.OpenDlg("BuildingConstruction", new BuildingConstruction.Parameter
        {
            buildingid = link.buildingType,
            tarLevel = link.TarLvl,
            targetPlot = building != null ? building.gameObject : null
        }, true, true, true);
    }

    /// <summary>Shows the middle of a kingdom block (ids count row by row from 1) of the player's kingdom.</summary>
    void FocusBlock(int blockId)
    {
        DynamicMapData map = PVPMapData.MapData;
        int perRow = Mathf.Max(1, (int)map.BlocksPerKingdom.x);
        int index = Mathf.Max(0, blockId - 1);
        long x = (long)((index % perRow + 0.5f) * map.TilesPerBlock.x);
        long y = (long)((index / perRow + 0.5f) * map.TilesPerBlock.y);
        LHGotoTile(new LPTile { k = PlayerData.inst.userData.world_id, x = x, y = y });
    }

    /// <summary>Points at the on-screen object of that name (a HUD button, say).</summary>
    void PointAt(string name)
    {
        GameObject target = string.IsNullOrEmpty(name) ? null : GameObject.Find(name);
        if (target != null)
            MountHint(target.transform);
    }
}
