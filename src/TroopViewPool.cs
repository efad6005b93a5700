/*
 * Pools march view objects. CreateTroopViews records the parent and fills the free stack with
 * inactive views up to INITIAL_COUNT. Get hands out a free view or creates a new one, then
 * activates it and tracks it as used. Release deactivates a view and returns it to the stack.
 * Views created before CreateTroopViews has set a parent are left unparented.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Troops
{
    /// <summary>
    /// The march views of the world map: a few are made when the map is set up and reused, more are
    /// made when all are out. They live under the map's root.
    /// </summary>
    public class TroopViewPool
    {
        public const string TROOP_VIEW_PATH = "Prefab/Kingdom/TroopView";
        public const int INITIAL_COUNT = 8;

        readonly Stack<MarchViewControler> m_Free = new Stack<MarchViewControler>();
        readonly List<MarchViewControler> m_Used = new List<MarchViewControler>();
        Transform m_Parent;

        public int FreeCount
        {
            get { return m_Free.Count; }
        }

        public int UsedCount
        {
            get { return m_Used.Count; }
        }

        public void CreateTroopViews(Transform parent)
        {
            m_Parent = parent;
            // Counts the views already free, so calling again only tops the stack back up to
            // INITIAL_COUNT instead of adding that many more.
            while (m_Free.Count < INITIAL_COUNT)
            {
                MarchViewControler view = Create();
                if (view == null)
                {
                    break;
                }
                view.gameObject.SetActive(false);
                m_Free.Push(view);
            }
        }

        public MarchViewControler Get()
        {
            MarchViewControler view = null;
            // Entries that compare equal to null, as Unity objects do once destroyed, are popped
            // and dropped, so destroyed views are not handed out.
            while (m_Free.Count > 0 && view == null)
            {
                view = m_Free.Pop();
            }
            if (view == null)
            {
                view = Create();
            }
            if (view != null)
            {
                view.gameObject.SetActive(true);
                m_Used.Add(view);
            }
            return view;
        }

        public void Release(MarchViewControler view)
        {
            if (view == null)
            {
                return;
            }
            // A view missing from the used list is still deactivated and pushed onto the free
            // stack.
            m_Used.Remove(view);
            view.gameObject.SetActive(false);
            m_Free.Push(view);
        }

        MarchViewControler Create()
        {
            GameObject prefab = AssetManager.Instance.HandyLoad(TROOP_VIEW_PATH, typeof(GameObject)) as GameObject;
            // Without the prefab, an empty object named TroopView is made so a view can still be
            // returned.
            GameObject go = prefab != null ? Object.Instantiate(prefab) : new GameObject("TroopView");
            if (m_Parent != null)
            {
                // false keeps the instance's local position, rotation and scale under the parent
                // instead of its world placement.
                go.transform.SetParent(m_Parent, false);
            }
            MarchViewControler view = go.GetComponent<MarchViewControler>();
            // Objects lacking a MarchViewControler get one added.
            if (view == null)
            {
                view = go.AddComponent<MarchViewControler>();
            }
            return view;
        }
    }
}
