using UnityEngine;

namespace UI
{
    /// <summary>
    /// Base of every screen that UIManager drives (dialogs, popups, HUDs, blockers).
    /// UIManager calls the lifecycle in this order:
    ///   OnCreate (once, when the instance is made from its prefab),
    ///   OnOpen (each time the screen is opened),
    ///   OnShow (each time it becomes visible; again when a covering dialog goes away),
    ///   OnHide (each time it stops being visible; through _Hide),
    ///   OnClose (when it is closed for good).
    /// Every step gets the parameter of the call that caused it. Leaving a dialog through the back
    /// path runs OnBackHandler first.
    /// </summary>
    public class UIControler : MonoBehaviour
    {
        /// <summary>
        /// Data handed to a screen; each screen derives its own Parameter class from it.
        /// </summary>
        public class UIParameter
        {
        }

        /// <summary>
        /// Whether the screen is still usable; answers that arrive after it closed check this.
        /// </summary>
        public class ScreenState
        {
            /// <summary>
            /// True while the screen is not open: before its first opening and after it closed.
            /// </summary>
            public bool isStatesInvalid = true;
        }

        protected ScreenState _state = new ScreenState();

        /// <summary>
        /// Extra value a screen reports with its page-open trace (set in OnOpen/OnShow).
        /// </summary>
        protected string _biParameter;

        /// <summary>
        /// Set by UIManager: the prefab path the screen was opened by.
        /// </summary>
        internal string uiPath = string.Empty;

        /// <summary>
        /// True when the screen was opened without a UI click leading to it.
        /// </summary>
        internal bool uiAutoOpened;

        private bool _created;

        private bool _opened;

        private bool _shown;

        /// <summary>
        /// The prefab path of the screen, as UIManager opened it.
        /// </summary>
        public virtual string Type
        {
            get { return uiPath; }
        }

        public bool IsOpened
        {
            get { return _opened; }
        }

        public bool IsShown
        {
            get { return _shown; }
        }

        public virtual void OnCreate(UIParameter orgParam = null)
        {
        }

        public virtual void OnOpen(UIParameter orgParam = null)
        {
        }

        public virtual void OnShow(UIParameter orgParam = null)
        {
        }

        public virtual void OnHide(UIParameter orgParam = null)
        {
        }

        public virtual void OnClose(UIParameter orgParam = null)
        {
        }

        /// <summary>
        /// Shows the screen (OnShow) unless it is already shown. UIManager uses this for screens it
        /// does not stack, such as the HUDs.
        /// </summary>
        public void Show(UIParameter orgParam = null)
        {
            if (!_shown)
            {
                DoShow(orgParam);
            }
        }

        /// <summary>
        /// Hides the screen (OnHide) if it is shown.
        /// </summary>
        public void Hide(UIParameter orgParam = null)
        {
            DoHide(orgParam);
        }

        /// <summary>
        /// Called when the screen is left through the back path (BackToPreDlg or the escape key),
        /// before it is hidden and closed.
        /// </summary>
        protected virtual void OnBackHandler()
        {
        }

        /// <summary>
        /// Makes the screen visible and runs OnShow.
        /// </summary>
        protected virtual void _Show(UIParameter orgParam)
        {
            _shown = true;
            gameObject.SetActive(true);
            OnShow(orgParam);
        }

        /// <summary>
        /// Runs OnHide and hides the screen.
        /// </summary>
        protected virtual void _Hide(UIParameter orgParam)
        {
            _shown = false;
            OnHide(orgParam);
            gameObject.SetActive(false);
        }

        internal void DoCreate(UIParameter orgParam)
        {
            if (_created)
            {
                return;
            }
            _created = true;
            OnCreate(orgParam);
        }

        internal string BIParameter
        {
            get { return _biParameter; }
        }

        internal void DoOpen(UIParameter orgParam)
        {
            _opened = true;
            _state.isStatesInvalid = false;
            OnOpen(orgParam);
        }

        internal void DoShow(UIParameter orgParam)
        {
            _Show(orgParam);
        }

        internal void DoHide(UIParameter orgParam)
        {
            if (_shown)
            {
                _Hide(orgParam);
            }
        }

        internal void DoBack()
        {
            OnBackHandler();
        }

        internal void DoClose(UIParameter orgParam)
        {
            DoHide(orgParam);
            if (_opened)
            {
                _opened = false;
                _state.isStatesInvalid = true;
                OnClose(orgParam);
            }
        }
    }
}
