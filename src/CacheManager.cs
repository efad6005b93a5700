using System.Collections.Generic;

/// <summary>Values kept for the session by key (downloaded data, computed lookups), dropped on restart.</summary>
public class CacheManager
{
    private static CacheManager _instance;

    public static CacheManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new CacheManager();
            return _instance;
        }
    }

    private readonly Dictionary<string, object> _cache = new Dictionary<string, object>();

    public void Set(string key, object value)
    {
        _cache[key] = value;
    }

    public bool TryGet<T>(string key, out T value)
    {
        object stored;
        if (_cache.TryGetValue(key, out stored) && stored is T)
        {
            value = (T)stored;
            return true;
        }
        value = default(T);
        return false;
    }

    public void Dispose()
    {
        _cache.Clear();
    }
}
