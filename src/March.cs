using DB;

namespace March
{
    /// <summary>
    /// One march the march system shows on the map: its id, its row of the march table and the
    /// view that draws it (taken from the troop view pool and given back on Dispose).
    /// </summary>
    public class March
    {
        public readonly long marchId;
        public MarchViewControler troopsView;

        readonly MarchSystem m_System;
        bool m_Disposed;

        public March(long id, MarchSystem system)
        {
            marchId = id;
            m_System = system;
        }

        public MarchData marchData
        {
            get { return DBManager.inst.DB_March.Get(marchId); }
        }

        public bool IsDisposed
        {
            get { return m_Disposed; }
        }

        /// <summary>
        /// Starts (or, when it is already shown, refreshes) the view from the march's row.
        /// </summary>
        public void Refresh(Troops.TroopViewPool pool)
        {
            MarchData data = marchData;
            if (data == null || m_Disposed)
            {
                return;
            }
            if (troopsView == null)
            {
                troopsView = pool != null ? pool.Get() : null;
                if (troopsView == null)
                {
                    return;
                }
                troopsView.Setup(data, this);
            }
            else
            {
                troopsView.UpdateData(data);
            }
        }

        /// <summary>
        /// The march is gone from the map: its view goes back to the pool and the system forgets
        /// it.
        /// </summary>
        public void Dispose()
        {
            if (m_Disposed)
            {
                return;
            }
            m_Disposed = true;
            if (troopsView != null)
            {
                MarchViewControler view = troopsView;
                troopsView = null;
                view.Clear();
                if (PVPSystem.Instance.IsAvailable && PVPSystem.Instance.Controller != null)
                {
                    PVPSystem.Instance.troopViewManager.Release(view);
                }
                else if (view != null)
                {
                    UnityEngine.Object.Destroy(view.gameObject);
                }
            }
            m_System.Forget(this);
        }
    }
}
