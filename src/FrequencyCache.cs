/*
 * Keeps up to size named objects, with the most recently added or found at the tail, and evicts
 * from the head. TryGetObject moves a hit to the tail. AddObject ignores a name already present
 * and, when full, first passes the head object to the optional destroy callback and removes it.
 * Clear passes every object to the callback.
 */
using System;
using System.Collections.Generic;

//频次缓存
public class FrequencyCache<T>
{
    /// <summary>
    /// size must be at least 1: with 0, the first AddObject calls RemoveAt(0) on an empty list,
    /// which throws.
    /// </summary>
    public FrequencyCache(int size, Action<T> func = null)
    {
        cache = new List<DataBlock>(size);
        cacheSize = size;
        destoryFunc = func;
    }

    public bool TryGetObject(string name, out T obj)
    {
        if (name == null)
            throw new ArgumentNullException("name");
        for (int i = 0; i < cache.Count; i++)
        {
            if (name == cache[i].name)
            {
                obj = cache[i].obj;
                //move to tail
                DataBlock tmp = cache[i];
                cache.RemoveAt(i);
                cache.Add(tmp);
                return true;
            }
        }
        obj = default(T);
        return false;
    }

    public void AddObject(string name, T obj)
    {
        if (name == null)
            throw new ArgumentNullException("name");
        if (cache.Find(b => (b.name == name)) != null)
            return;
        // Example with size 2: add A and B, then look up A so the order is B, A. Adding C then
        // evicts B and leaves A, C.
        if (cacheSize == cache.Count)
        {
            if (destoryFunc != null)
            {
                destoryFunc(cache[0].obj);
            }

            cache.RemoveAt(0);
        }

        DataBlock node = new DataBlock(name, obj);
        cache.Add(node);
    }

    public void Clear()
    {
        if (destoryFunc != null)
        {
            for (int i = 0; i < cache.Count; i++)
            {
                destoryFunc(cache[i].obj);
            }
        }
        cache.Clear();
    }

    private List<DataBlock> cache;
    private int cacheSize;
    private Action<T> destoryFunc;

    public class DataBlock
    {
        public DataBlock(string name, T obj)
        {
            this.name = name;
            this.obj = obj;
        }

        public string name;
        public T obj;
    }
}
