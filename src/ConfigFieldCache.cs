/*
 * Memoizes one field of raw config records by internal id. Initialize must run first: it stores
 * the raw source and resolves the field's index from its key once. Get then serves values from the
 * cache or fetches them as type T.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DB;

/// <summary>
/// The cache of the configs.
/// </summary>
/// <typeparam name="T">The type of the cached field value</typeparam>
public class ConfigFieldCache<T>
{
    private ConfigRawData _rawCache;
	private Dictionary<int, T> _cache; // real data
	private Type _type;
	private int _index;
	
	public ConfigFieldCache()
	{
	}
	
	public void Initialize(ConfigRawData rawCache, string key)
	{
		_rawCache = rawCache;
		_cache = new Dictionary<int, T>();
		_type = typeof(T);
		_index = _rawCache.GetFieldIndex(key);
	}

    public T Get(int internalId, [Optional] T defaultValue)
    {
        T t;
        if (!_cache.TryGetValue(internalId, out t))
        {
            object value;
            if (_rawCache.TryGetRecordField(_type, internalId, _index, out value))
            {
                t = (T)value;
            }
            else
            {
                t = defaultValue;
            }
            // The default is cached too. A later call for the same id returns it without asking
            // the raw data again, and ignores any new defaultValue.
            _cache.Add(internalId, t);
        }

        return t;
	}
}
