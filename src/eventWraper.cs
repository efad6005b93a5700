/*
 * Wraps a single delegate for each arity, from no parameters up to four, behind Invoke,
 * AddListener and RemoveListener. Adding a listener removes it first, so a given listener is
 * registered at most once and runs once per Invoke. Invoking with no listeners does nothing.
 */
using UnityEngine;

public class eventWraper 
{
    private System.Action m_delegate;

    /// <summary>
    /// The null check covers the empty case, because removing the last listener leaves the delegate
    /// null.
    /// </summary>
    public void Invoke()
    {
        if (m_delegate != null)
        {
            m_delegate();
        }
    }

    /// <summary>
    /// Delegate equality depends on method and target, so a new closure instance counts as a
    /// separate listener and cannot be removed through a different instance.
    /// </summary>
    public void AddListener(System.Action listener)
    {
        m_delegate -= listener;
        m_delegate += listener;
    }

    /// <summary>
    /// Removing a listener that was never added leaves the delegate unchanged.
    /// </summary>
    public void RemoveListener(System.Action listener)
    {
        m_delegate -= listener;
    }
}

/// <summary>
/// Same contract as the parameterless version, passing the argument through to every listener.
/// </summary>
public class eventWraper<T>
{
    private System.Action<T> m_delegate;

    public void Invoke(T param)
    {
        if (m_delegate != null)
        {
            m_delegate(param);
        }
    }

    public void AddListener(System.Action<T> listener)
    {
        m_delegate -= listener;
        m_delegate += listener;
    }

    public void RemoveListener(System.Action<T> listener)
    {
        m_delegate -= listener;
    }
}

public class eventWraper<T1, T2>
{
    private System.Action<T1, T2> m_delegate;

    public void Invoke(T1 param1, T2 param2)
    {
        if (m_delegate != null)
        {
            m_delegate(param1, param2);
        }
    }

    public void AddListener(System.Action<T1, T2> listener)
    {
        m_delegate -= listener;
        m_delegate += listener;
    }

    public void RemoveListener(System.Action<T1, T2> listener)
    {
        m_delegate -= listener;
    }
}
public class eventWraper<T1, T2, T3>
{
    private System.Action<T1, T2, T3> m_delegate;

    public void Invoke(T1 param1, T2 param2, T3 param3)
    {
        if (m_delegate != null)
        {
            m_delegate(param1, param2, param3);
        }
    }

    public void AddListener(System.Action<T1, T2, T3> listener)
    {
        m_delegate -= listener;
        m_delegate += listener;
    }

    public void RemoveListener(System.Action<T1, T2, T3> listener)
    {
        m_delegate -= listener;
    }
}
public class eventWraper<T1, T2, T3, T4>
{
    private System.Action<T1, T2, T3, T4> m_delegate;

    public void Invoke(T1 param1, T2 param2, T3 param3, T4 param4)
    {
        if (m_delegate != null)
        {
            m_delegate(param1, param2, param3, param4);
        }
    }

    public void AddListener(System.Action<T1, T2, T3, T4> listener)
    {
        m_delegate -= listener;
        m_delegate += listener;
    }

    public void RemoveListener(System.Action<T1, T2, T3, T4> listener)
    {
        m_delegate -= listener;
    }
}
