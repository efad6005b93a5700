/*
 * Caches TroopInfo objects by unit id in a singleton made on first use. The first request for an
 * id creates its TroopInfo, and later requests for that id return the same object until Clear
 * empties the cache.
 */
using System.Collections.Generic;

/// <summary>
/// One TroopInfo per unit id, so reports can key their rows by it.
/// </summary>
public class TroopInfoManager
{
    private static TroopInfoManager _instance;

    private readonly Dictionary<string, TroopInfo> _infos = new Dictionary<string, TroopInfo>();

    public static TroopInfoManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new TroopInfoManager();
            }
            return _instance;
        }
    }

    public TroopInfo GetTroopInfo(string unitId)
    {
        // A null id maps to the empty-string key, so all null requests share one TroopInfo.
        string key = unitId ?? string.Empty;
        TroopInfo info;
        if (!_infos.TryGetValue(key, out info))
        {
            info = new TroopInfo(key);
            _infos.Add(key, info);
        }
        return info;
    }

    public void Clear()
    {
        _infos.Clear();
    }
}
