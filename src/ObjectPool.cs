/// <summary>
/// Recycles T instances: Allocate takes the last released one or creates a new one, Release stores
/// it, and Clear drops all stored instances.
/// </summary>
public class ObjectPool<T> where T : class, new()
{
    BetterList<T> m_Pool = new BetterList<T>();

    public T Allocate()
    {
        if (m_Pool.size > 0)
        {
            T ret = m_Pool.Pop();
            return ret;
        }

        return new T();
    }

    public void Release(T o)
    {
        m_Pool.Add(o);
    }

    public void Clear()
    {
        m_Pool.Clear();
    }
}
