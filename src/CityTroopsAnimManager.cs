/*
 * Creates and tracks marching squads. SendTroops finds a path through a waypoint graph and adds
 * the squad's troops to cityTroops. It then builds a CityTroopsAnimControler on a new object,
 * gives it an ID from a counter starting at 1, and starts it. On arrival the controller's event
 * lowers cityTroops and forwards onTroopArraived, and the controller then calls DestoryTroops to
 * unsubscribe and destroy it. Awake must have run first, since controllers reach this object
 * through the static inst.
 */
using SimplePath;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CityTroopsAnimManager : MonoBehaviour
{

    Dictionary<int, CityTroopsAnimControler> _troops;
    public WayPointGraph cityPath;
    public WayPointGraph paradeGroundPath;
    public Transform startPoint1;
    public Transform startPoint2;
    public Transform startPoint3;
    public Transform startPoint4;
    public Transform endPoint;


    /// <summary>
    /// Troops currently marching per type: raised on send, lowered on arrival.
    /// </summary>
    public Dictionary<TroopType, int> cityTroops = new Dictionary<TroopType, int>();

    public event Action<TroopType,long> onTroopArraived;

    private int troopsIDCount = 1;

    private static CityTroopsAnimManager _inst;
    public static CityTroopsAnimManager inst
    {
        get
        {
            return _inst;
        }
    }

    public void Awake()
    {
        _inst = this;
        _troops = new Dictionary<int, CityTroopsAnimControler>();
    }

    public  void SendTroops(WayPointGraph wayPointGraph, Vector3 startPosition, Vector3 endPosition, CityTroopsAnimControler.Parameter param)
    {
        List<Vector3> path = SimplePath.GraphManager.Search(wayPointGraph, startPosition, endPosition);
        if (cityTroops.ContainsKey(param.troopType))
        {
            cityTroops[param.troopType] += param.troopsCount;
        }
        else
        {
            cityTroops.Add(param.troopType, param.troopsCount);
        }

        var anim = new GameObject("CityTroopAnim");
        anim.transform.parent = wayPointGraph.transform;
        CityTroopsAnimControler controller = anim.AddComponent<CityTroopsAnimControler>();
        controller.troopReachDes += OnCityTroopsArrived;
        // The ID is written into the parameter copy before StartMoving, so the controller's ID
        // matches this dictionary key.
        _troops.Add(troopsIDCount, controller);

        param.ID = troopsIDCount;

        troopsIDCount++;

        controller.StartMoving(path, param);

        // Scale is 85×85×1 times the type factor: infantry gives (68, 68, 0.8), and other types
        // stay at 85.
        anim.transform.localScale = new Vector3(85f, 85f, 1) * _GetFactorOfMovingMode(param.troopType);
        CitadelSystem.inst.paradeGroundManager.FreshCityTroops();
    }

    /// <summary>
    /// Only infantry gets a factor other than 1.
    /// </summary>
    private float _GetFactorOfMovingMode(TroopType type)
    {
        switch (type)
        {
            case TroopType.class_infantry:
                {
                    return 0.8f;
                }
            case TroopType.class_ranged:
            case TroopType.class_cavalry:
                {
                    return 1.0f;
                }
            case TroopType.class_artyfar:
                {
                    return 1.0f;
                }
        }
        return 1.0f;
    }


    public void OnCityTroopsArrived(TroopType troopType, int troopCount)
    {
        if (cityTroops.ContainsKey(troopType))
        {
            cityTroops[troopType] -= troopCount;
        }

        if (onTroopArraived != null)
        {
            onTroopArraived(troopType, troopCount);
        }
    }

    public void DestoryTroops(int ID)
    {
        if (_troops.ContainsKey(ID))
        {
            // Unsubscribing before the destroy leaves no handler of this manager on the removed
            // controller.
            _troops[ID].troopReachDes -= OnCityTroopsArrived;
            var go = _troops[ID].gameObject;
            _troops.Remove(ID);
            GameObject.Destroy(go);
        }

    }
    public void ClearTroops()
    {
        // Keys are copied first because DestoryTroops removes entries, and changing a Dictionary
        // while enumerating its keys throws.
        List<int> IDList = new List<int>();
        foreach (var key in _troops.Keys)
            IDList.Add(key);
        foreach (var key in IDList)
            DestoryTroops(key);
        _troops.Clear();
        // The tally is emptied too, so squads cleared mid-march drop out of cityTroops without
        // being reported as arrived.
        cityTroops.Clear();
    }
}
