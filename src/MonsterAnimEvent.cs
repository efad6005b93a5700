using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// State of a monster model on the map: which marches are fighting it (it plays its hit loop while
/// any is) and whether it has been killed. The animator parameters are "hit" and "die".
/// </summary>
public class MonsterAnimEvent : MonoBehaviour
{
    readonly List<long> m_Attackers = new List<long>();
    bool m_Dead;
    Animator m_Animator;

    public int AttackerCount
    {
        get { return m_Attackers.Count; }
    }

    public bool IsDead
    {
        get { return m_Dead; }
    }

    Animator TheAnimator
    {
        get
        {
            if (m_Animator == null)
            {
                m_Animator = GetComponentInChildren<Animator>();
            }
            return m_Animator;
        }
    }

    public void AddAttacker(long marchId)
    {
        if (!m_Attackers.Contains(marchId))
        {
            m_Attackers.Add(marchId);
        }
        UpdateAnimator();
    }

    public void RemoveAttacker(long marchId)
    {
        m_Attackers.Remove(marchId);
        UpdateAnimator();
    }

    public void Kill()
    {
        m_Dead = true;
        m_Attackers.Clear();
        Animator animator = TheAnimator;
        if (animator != null)
        {
            animator.SetBool("hit", false);
            animator.SetTrigger("die");
        }
    }

    public void Reset()
    {
        m_Dead = false;
        m_Attackers.Clear();
        Animator animator = TheAnimator;
        if (animator != null)
        {
            animator.SetBool("hit", false);
            animator.ResetTrigger("die");
        }
        gameObject.SetActive(true);
    }

    void UpdateAnimator()
    {
        Animator animator = TheAnimator;
        if (animator != null && !m_Dead)
        {
            animator.SetBool("hit", m_Attackers.Count > 0);
        }
    }
}
