using System;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Base of the popups opened through UIManager.OpenPopup. Each opening makes a new instance
    /// from the prefab; closing runs OnHide and OnClose and destroys it.
    /// </summary>
    public class Popup : UIControler
    {
        /// <summary>
        /// Base of every popup's parameter class.
        /// </summary>
        public class PopupParameter : UIParameter
        {
        }

        /// <summary>
        /// Id given by UIManager when the popup opens; ClosePopup takes it.
        /// </summary>
        public int ID { get; internal set; }

        /// <summary>
        /// Depth of the popup's lowest panel; the panels of the prefab keep their order above it.
        /// </summary>
        public int basePanelDepth { get; internal set; }

        /// <summary>
        /// Set by PriorityPopupQueue; called after the popup has closed.
        /// </summary>
        public Action<Popup> onPriorityClose;

        private UIPanel[] _panels;

        private int[] _panelDepths;

        /// <summary>
        /// Opens the popup in place, as a part of the screen that holds it (not through UIManager):
        /// OnCreate the first time, then OnOpen with the parameter.
        /// </summary>
        public void Open(UIParameter orgParam = null)
        {
            DoCreate(orgParam);
            DoOpen(orgParam);
        }

        /// <summary>
        /// Closes this popup through UIManager.
        /// </summary>
        public void Close(UIParameter orgParam = null)
        {
            UIManager.inst.ClosePopup(ID, orgParam);
        }

        /// <summary>
        /// Puts the popup's panels at baseDepth and above, keeping their order in the prefab.
        /// </summary>
        internal void SetBaseDepth(int baseDepth)
        {
            basePanelDepth = baseDepth;
            if (_panels == null)
            {
                _panels = GetComponentsInChildren<UIPanel>(true);
                _panelDepths = new int[_panels.Length];
                int lowest = int.MaxValue;
                for (int i = 0; i < _panels.Length; i++)
                {
                    lowest = Mathf.Min(lowest, _panels[i].depth);
                }
                for (int i = 0; i < _panels.Length; i++)
                {
                    _panelDepths[i] = _panels[i].depth - lowest;
                }
            }
            for (int i = 0; i < _panels.Length; i++)
            {
                if (_panels[i] != null)
                {
                    _panels[i].depth = baseDepth + _panelDepths[i];
                }
            }
        }

        /// <summary>
        /// Number of depth steps the popup's panels take, at least one.
        /// </summary>
        internal int DepthSpan
        {
            get
            {
                int span = 1;
                if (_panelDepths != null)
                {
                    for (int i = 0; i < _panelDepths.Length; i++)
                    {
                        span = Mathf.Max(span, _panelDepths[i] + 1);
                    }
                }
                return span;
            }
        }
    }
}
