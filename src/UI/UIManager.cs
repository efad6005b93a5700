using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Opens and closes every screen of the game. It sits on the UI root ("UIManager" object of the
    /// boot scene) and keeps:
    ///  - the dialog stack (OpenDlg pushes, BackToPreDlg pops one, CloseDlg closes all),
    ///  - the popup list above the dialogs (OpenPopup, ClosePopup by id, CloseTopPopup, CloseAllPopup),
    ///  - the system blockers above everything (ShowSystemBlocker/HideSystemBlocker),
    ///  - the HUDs, the toast, the cameras and the full-screen covers.
    /// Screens are made from their prefabs, which live under the Resources folders named by the
    /// *_PATH constants below, followed by the path the code opens them with
    /// (e.g. "Alliance/AllianceDlg" loads "Prefab/UI/Dialogs/Alliance/AllianceDlg").
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        /// <summary>
        /// Paths of dialogs that other code names through a constant.
        /// </summary>
        public static class DialogType
        {
            public const string IAPStoreDialog = "IAP/IAPStoreDialog";
        }

        public const string DIALOG_PATH = "Prefab/UI/Dialogs/";
        public const string POPUP_PATH = "Prefab/UI/Popups/";
        public const string BLOCKER_PATH = "Prefab/UI/Blockers/";
        public const string HUD_PATH = "Prefab/UI/Hud/";
        public const string COMMON_PATH = "Prefab/UI/Common/";

        /// <summary>
        /// Panel depths of the layers: dialogs below popups, popups below blockers and toasts.
        /// </summary>
        private const int DIALOG_DEPTH = 100;
        private const int POPUP_DEPTH = 1000;
        private const int BLOCKER_DEPTH = 5000;
        private const int MANUAL_BLOCKER_DEPTH = 6000;

        public static UIManager inst;

        private class DialogEntry
        {
            public string path;
            public Dialog dialog;
            public UIControler.UIParameter param;
        }

        [SerializeField] private UIRoot _uiRoot;
        [SerializeField] private Camera _ui2DCamera;
        [SerializeField] private Camera _ui2DOverlayCamera;
        [SerializeField] private PublicHUD _publicHUD;
        [SerializeField] private TimerHUD _timerHUD;
        [SerializeField] private Toast _toast;
        [SerializeField] private GameObject _fullScreenGrey;
        /// <summary>
        /// Cameras of the city and world scenes, found when first asked for.
        /// </summary>
        [NonSerialized] private CityCamera _cityCamera;
        [NonSerialized] private TileCamera _tileCamera;

        public SplashScreen splashScreen;

        /// <summary>
        /// The cloud cover used for scene changes; set once it is loaded (InitUserDataState).
        /// </summary>
        public CloudScreen Cloud;

        public UIAtlas atlasBasicGui;

        public UIAtlas atlasGUI_2;

        public PriorityPopupQueue priorityPopupQueue = new PriorityPopupQueue();

        /// <summary>
        /// Raised when the last dialog or popup closes and nothing is left open.
        /// </summary>
        public event Action OnWindowClear;

        private Transform _dialogRoot;
        private Transform _popupRoot;
        private Transform _blockerRoot;
        private Transform _hudRoot;
        private UIPanel _popupZBlock;
        private GameObject _manualBlocker;

        private readonly List<DialogEntry> _dialogStack = new List<DialogEntry>();
        private readonly Dictionary<string, Dialog> _dialogCache = new Dictionary<string, Dialog>();
        private readonly HashSet<string> _dialogsLoading = new HashSet<string>();
        private readonly List<Popup> _popups = new List<Popup>();

        /// <summary>The popup whose OnCreate/OnOpen runs: closing every popup from there leaves it open.</summary>
        private Popup _opening;
        private readonly Dictionary<string, SystemBlocker> _blockers = new Dictionary<string, SystemBlocker>();
        private int _popupSerial;
        private int _popupZBlockDepth;

        #region parts

        public UIRoot uiRoot
        {
            get
            {
                if (_uiRoot == null)
                {
                    _uiRoot = GetComponentInChildren<UIRoot>(true);
                    if (_uiRoot == null)
                    {
                        _uiRoot = gameObject.AddComponent<UIRoot>();
                    }
                }
                return _uiRoot;
            }
        }

        /// <summary>
        /// The camera that draws the 2D UI; the layers of the UIManager sit under it.
        /// </summary>
        public Camera ui2DCamera
        {
            get
            {
                if (_ui2DCamera == null)
                {
                    _ui2DCamera = CreateCamera("UI2DCamera", 1);
                }
                return _ui2DCamera;
            }
        }

        /// <summary>
        /// The camera drawn above ui2DCamera (cloud cover, opening movie, toasts).
        /// </summary>
        public Camera ui2DOverlayCamera
        {
            get
            {
                if (_ui2DOverlayCamera == null)
                {
                    _ui2DOverlayCamera = CreateCamera("UI2DOverlayCamera", 2);
                }
                return _ui2DOverlayCamera;
            }
        }

        public CityCamera cityCamera
        {
            get
            {
                if (_cityCamera == null)
                {
                    _cityCamera = FindObjectOfType<CityCamera>();
                }
                return _cityCamera;
            }
            set { _cityCamera = value; }
        }

        public TileCamera tileCamera
        {
            get
            {
                if (_tileCamera == null)
                {
                    _tileCamera = FindObjectOfType<TileCamera>();
                }
                return _tileCamera;
            }
            set { _tileCamera = value; }
        }

        /// <summary>
        /// The main HUD (resources, city/world buttons, the mini panels).
        /// </summary>
        public PublicHUD publicHUD
        {
            get
            {
                if (_publicHUD == null)
                {
                    _publicHUD = CreatePart<PublicHUD>(HUD_PATH + "PublicHUD", HudRoot);
                }
                return _publicHUD;
            }
        }

        /// <summary>
        /// The list of running map jobs.
        /// </summary>
        public TimerHUD timerHUD
        {
            get
            {
                if (_timerHUD == null)
                {
                    _timerHUD = CreatePart<TimerHUD>(HUD_PATH + "TimerHUD", HudRoot);
                }
                return _timerHUD;
            }
        }

        /// <summary>
        /// The one-line toast shown at the top of the screen.
        /// </summary>
        public Toast toast
        {
            get
            {
                if (_toast == null)
                {
                    _toast = CreatePart<Toast>(COMMON_PATH + "Toast", ui2DOverlayCamera.transform);
                    if (_toast != null)
                    {
                        // A toast rests hidden, its background too, until Show.
                        _toast.Hide();
                    }
                }
                return _toast;
            }
        }

        public ToastManager toastManager
        {
            get { return ToastManager.Instance; }
        }

        /// <summary>
        /// Grey full-screen cover, hidden unless the game shows it.
        /// </summary>
        public GameObject fullScreenGrey
        {
            get
            {
                if (_fullScreenGrey == null)
                {
                    _fullScreenGrey = CreateCover("FullScreenGrey", MANUAL_BLOCKER_DEPTH + 1);
                    _fullScreenGrey.GetComponentInChildren<UIWidget>().color = Color.grey;
                }
                return _fullScreenGrey;
            }
        }

        private Transform HudRoot
        {
            get
            {
                if (_hudRoot == null)
                {
                    _hudRoot = CreateLayer("Huds");
                }
                return _hudRoot;
            }
        }

        private Transform DialogRoot
        {
            get
            {
                if (_dialogRoot == null)
                {
                    _dialogRoot = CreateLayer("Dialogs");
                }
                return _dialogRoot;
            }
        }

        private Transform PopupRoot
        {
            get
            {
                if (_popupRoot == null)
                {
                    _popupRoot = CreateLayer("Popups");
                }
                return _popupRoot;
            }
        }

        /// <summary>
        /// Parent of the popups, also used for the light popups of PopupManager.
        /// </summary>
        internal Transform PopupLayer
        {
            get { return PopupRoot; }
        }

        private Transform BlockerRoot
        {
            get
            {
                if (_blockerRoot == null)
                {
                    _blockerRoot = CreateLayer("Blockers");
                }
                return _blockerRoot;
            }
        }

        private Camera CreateCamera(string cameraName, float cameraDepth)
        {
            GameObject go = new GameObject(cameraName);
            go.layer = gameObject.layer;
            go.transform.parent = transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            Camera cam = go.AddComponent<Camera>();
            cam.orthographic = true;
            cam.depth = cameraDepth;
            go.AddComponent<UICamera>();
            return cam;
        }

        private Transform CreateLayer(string layerName)
        {
            GameObject go = new GameObject(layerName);
            go.layer = gameObject.layer;
            go.transform.parent = ui2DCamera.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            return go.transform;
        }

        /// <summary>
        /// A full-screen widget on its own panel that catches every touch below it.
        /// </summary>
        private GameObject CreateCover(string coverName, int depth)
        {
            GameObject go = new GameObject(coverName);
            go.layer = gameObject.layer;
            go.transform.parent = ui2DCamera.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            UIPanel panel = go.AddComponent<UIPanel>();
            panel.depth = depth;
            UIWidget widget = NGUITools.AddWidget<UIWidget>(go);
            widget.width = uiRoot.manualWidth;
            widget.height = uiRoot.manualHeight;
            NGUITools.AddWidgetCollider(widget.gameObject);
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// Makes a part of the UI from its prefab under parent.
        /// </summary>
        private T CreatePart<T>(string prefabPath, Transform parent) where T : Component
        {
            GameObject prefab = AssetManager.Instance.HandyLoad(prefabPath, typeof(GameObject)) as GameObject;
            if (prefab == null)
            {
                D.error("UIManager: cannot load {0}", prefabPath);
                return null;
            }
            GameObject go = NGUITools.AddChild(parent.gameObject, prefab);
            T part = go.GetComponent<T>();
            if (part == null)
            {
                D.error("UIManager: {0} carries no {1}", prefabPath, typeof(T).Name);
                Destroy(go);
            }
            return part;
        }

        #endregion

        #region lifecycle

        void Awake()
        {
            inst = this;
            gameObject.name = "UIManager";
            // The scene's UI root ("/UIManager/UI Root"), under which some screens place themselves directly.
            if (transform.Find("UI Root") == null)
            {
                GameObject root = new GameObject("UI Root");
                root.layer = gameObject.layer;
                root.transform.parent = transform;
            }
        }

        void OnDestroy()
        {
            if (inst == this)
            {
                inst = null;
            }
        }

        /// <summary>
        /// Called when the game starts (GameEngine.InitAllMgrs): shows the main HUD.
        /// </summary>
        public void Init()
        {
            publicHUD.Show(null);
        }

        /// <summary>
        /// Fills the timer list with the running jobs and keeps it following them.
        /// </summary>
        public void InitTimerHud()
        {
            timerHUD.InitTimerHud();
        }

        /// <summary>
        /// Closes every screen and drops the cached dialogs (restart of the game).
        /// </summary>
        public void Dispose()
        {
            CloseAllPopup(null);
            CloseDlg(null);
            List<string> blockerNames = new List<string>(_blockers.Keys);
            for (int i = 0; i < blockerNames.Count; i++)
            {
                HideSystemBlocker(blockerNames[i], null);
            }
            foreach (SystemBlocker blocker in _blockers.Values)
            {
                if (blocker != null)
                {
                    Destroy(blocker.gameObject);
                }
            }
            _blockers.Clear();
            foreach (Dialog dlg in _dialogCache.Values)
            {
                if (dlg != null)
                {
                    Destroy(dlg.gameObject);
                }
            }
            _dialogCache.Clear();
            _dialogsLoading.Clear();
            priorityPopupQueue = new PriorityPopupQueue();
            HideManualBlocker();
            if (_publicHUD != null)
            {
                _publicHUD.Hide(null);
            }
            OnWindowClear = null;
        }

        /// <summary>
        /// The application went to the background: a touch circle left open would keep a press
        /// that never ends, so both circles are closed.
        /// </summary>
        public void OnLostDevice()
        {
            CloseCityTouchCircle();
            CloseKingdomTouchCircle();
        }

        /// <summary>
        /// The back key: closes the top popup, else goes back one dialog. Returns false when
        /// nothing was open, so the caller can offer to quit.
        /// </summary>
        public bool OnEscapeHandler()
        {
            if (_popups.Count > 0)
            {
                CloseTopPopup(null);
                return true;
            }
            if (_dialogStack.Count > 0)
            {
                BackToPreDlg(null, null);
                return true;
            }
            return false;
        }

        #endregion

        #region dialogs

        public int dialogStackCount
        {
            get { return _dialogStack.Count; }
        }

        public bool IsDialogClear
        {
            get { return _dialogStack.Count == 0; }
        }

        /// <summary>
        /// Opens the dialog at dlgPath with param on top of the stack. The dialog below is hidden
        /// (hidePrevious) and kept on the stack for BackToPreDlg (keepPrevious); otherwise it is
        /// closed. A dialog already on the stack moves to the top and is opened again.
        /// </summary>
        public Dialog OpenDlg(string dlgPath, UIControler.UIParameter param = null, bool hidePrevious = true, bool keepPrevious = true, bool tracePage = true)
        {
            Dialog dlg = GetOrCreateDlg(dlgPath, param);
            if (dlg == null)
            {
                return null;
            }

            for (int i = _dialogStack.Count - 1; i >= 0; i--)
            {
                if (_dialogStack[i].dialog == dlg)
                {
                    _dialogStack.RemoveAt(i);
                    CloseEntry(dlg, null, tracePage);
                }
            }

            if (_dialogStack.Count > 0)
            {
                DialogEntry top = _dialogStack[_dialogStack.Count - 1];
                if (!keepPrevious)
                {
                    _dialogStack.RemoveAt(_dialogStack.Count - 1);
                    CloseEntry(top.dialog, null, tracePage);
                }
                else if (hidePrevious)
                {
                    top.dialog.DoHide(null);
                }
            }

            DialogEntry entry = new DialogEntry();
            entry.path = dlgPath;
            entry.dialog = dlg;
            entry.param = param;
            _dialogStack.Add(entry);

            dlg.transform.SetAsLastSibling();
            dlg.uiAutoOpened = UICamera.currentTouch == null;
            dlg.SetBackVisible(_dialogStack.Count > 1);
            // A cached dialog opens active as a new one does, so its widgets (a tab group) see each other.
            dlg.gameObject.SetActive(true);
            dlg.DoOpen(param);
            if (IsOnStack(dlg))
            {
                dlg.DoShow(param);
            }
            if (tracePage)
            {
                OperationTrace.TraceOpenPage(dlg.gameObject.name, dlg.uiAutoOpened, dlg.BIParameter);
            }
            return dlg;
        }

        /// <summary>
        /// Closes the top dialog and shows the one below it again. A param for the dialog below
        /// opens it again with that parameter; closeParam goes to the closing dialog.
        /// </summary>
        public void BackToPreDlg(UIControler.UIParameter param = null, UIControler.UIParameter closeParam = null)
        {
            if (_dialogStack.Count == 0)
            {
                return;
            }
            DialogEntry top = _dialogStack[_dialogStack.Count - 1];
            _dialogStack.RemoveAt(_dialogStack.Count - 1);
            top.dialog.DoBack();
            CloseEntry(top.dialog, closeParam, true);

            if (_dialogStack.Count > 0)
            {
                DialogEntry previous = _dialogStack[_dialogStack.Count - 1];
                previous.dialog.SetBackVisible(_dialogStack.Count > 1);
                if (param != null)
                {
                    previous.param = param;
                    previous.dialog.DoOpen(param);
                }
                if (IsOnStack(previous.dialog))
                {
                    previous.dialog.Show(previous.param);
                }
            }
            CheckWindowClear();
        }

        /// <summary>
        /// Closes every dialog of the stack, the top one first.
        /// </summary>
        public void CloseDlg(UIControler.UIParameter param = null)
        {
            while (_dialogStack.Count > 0)
            {
                DialogEntry top = _dialogStack[_dialogStack.Count - 1];
                _dialogStack.RemoveAt(_dialogStack.Count - 1);
                CloseEntry(top.dialog, param, true);
            }
            CheckWindowClear();
        }

        public bool IsDlgExist(string dlgPath)
        {
            return FindEntry(dlgPath) != null;
        }

        public bool IsTheCurrentDialog(string dlgPath)
        {
            return _dialogStack.Count > 0 && _dialogStack[_dialogStack.Count - 1].path == dlgPath;
        }

        /// <summary>
        /// The open dialog of dlgPath, or null when it is not on the stack.
        /// </summary>
        public T GetDlg<T>(string dlgPath) where T : Dialog
        {
            DialogEntry entry = FindEntry(dlgPath);
            return entry == null ? null : entry.dialog as T;
        }

        /// <summary>
        /// Loads the dialog in the background and keeps it ready (hidden) for its first opening.
        /// </summary>
        public void _CreateDlgUIAsync(string dlgPath)
        {
            if (_dialogCache.ContainsKey(dlgPath) || _dialogsLoading.Contains(dlgPath))
            {
                return;
            }
            _dialogsLoading.Add(dlgPath);
            AssetManager.Instance.LoadAsync(DIALOG_PATH + dlgPath, delegate(UnityEngine.Object obj, bool ret)
            {
                _dialogsLoading.Remove(dlgPath);
                if (ret && !_dialogCache.ContainsKey(dlgPath))
                {
                    Dialog dlg = InstantiateDlg(dlgPath, obj as GameObject, null);
                    if (dlg != null)
                    {
                        dlg.gameObject.SetActive(false);
                    }
                }
            }, typeof(GameObject));
        }

        private Dialog GetOrCreateDlg(string dlgPath, UIControler.UIParameter param)
        {
            Dialog dlg;
            if (_dialogCache.TryGetValue(dlgPath, out dlg) && dlg != null)
            {
                return dlg;
            }
            _dialogCache.Remove(dlgPath);
            GameObject prefab = AssetManager.Instance.HandyLoad(DIALOG_PATH + dlgPath, typeof(GameObject)) as GameObject;
            if (prefab == null)
            {
                D.error("UIManager.OpenDlg: no prefab for {0}", dlgPath);
                return null;
            }
            return InstantiateDlg(dlgPath, prefab, param);
        }

        private Dialog InstantiateDlg(string dlgPath, GameObject prefab, UIControler.UIParameter param)
        {
            if (prefab == null)
            {
                return null;
            }
            GameObject go = NGUITools.AddChild(DialogRoot.gameObject, prefab);
            go.SetActive(true);
            Dialog dlg = go.GetComponent<Dialog>();
            if (dlg == null)
            {
                D.error("UIManager.OpenDlg: {0} is not a Dialog", dlgPath);
                Destroy(go);
                return null;
            }
            dlg.uiPath = dlgPath;
            SetPanelDepths(go, DIALOG_DEPTH);
            dlg.WireFrameButtons();
            _dialogCache[dlgPath] = dlg;
            dlg.DoCreate(param);
            return dlg;
        }

        private void CloseEntry(UIControler screen, UIControler.UIParameter param, bool tracePage)
        {
            screen.DoClose(param);
            screen.gameObject.SetActive(false);
            if (tracePage)
            {
                OperationTrace.TraceClosePage(screen.gameObject.name, screen.uiAutoOpened);
            }
        }

        private bool IsOnStack(Dialog dlg)
        {
            for (int i = 0; i < _dialogStack.Count; i++)
            {
                if (_dialogStack[i].dialog == dlg)
                {
                    return true;
                }
            }
            return false;
        }

        private DialogEntry FindEntry(string dlgPath)
        {
            for (int i = _dialogStack.Count - 1; i >= 0; i--)
            {
                if (_dialogStack[i].path == dlgPath)
                {
                    return _dialogStack[i];
                }
            }
            return null;
        }

        #endregion

        #region popups

        public bool IsPopupClear
        {
            get { return _popups.Count == 0; }
        }

        /// <summary>
        /// True while a dialog or popup is open that the game opened by itself, not from a click.
        /// </summary>
        public bool ExistAutoOpened
        {
            get
            {
                for (int i = 0; i < _popups.Count; i++)
                {
                    if (_popups[i].uiAutoOpened)
                    {
                        return true;
                    }
                }
                for (int i = 0; i < _dialogStack.Count; i++)
                {
                    if (_dialogStack[i].dialog.uiAutoOpened)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Depth of the full-screen block that sits under the top popup and keeps touches from
        /// reaching what is below it.
        /// </summary>
        public int popupZBlockDepth
        {
            get { return _popupZBlockDepth; }
            set
            {
                _popupZBlockDepth = value;
                if (_popupZBlock == null)
                {
                    _popupZBlock = CreateCover("PopupZBlock", value).GetComponent<UIPanel>();
                    _popupZBlock.transform.parent = PopupRoot;
                }
                _popupZBlock.depth = value;
                _popupZBlock.gameObject.SetActive(_popups.Count > 0);
            }
        }

        /// <summary>
        /// Opens a new popup from the prefab at popupPath above everything open. Returns it, or
        /// null when the prefab holds no popup.
        /// </summary>
        public Popup OpenPopup(string popupPath, UIControler.UIParameter param = null)
        {
            GameObject prefab = AssetManager.Instance.HandyLoad(POPUP_PATH + popupPath, typeof(GameObject)) as GameObject;
            if (prefab == null)
            {
                D.error("UIManager.OpenPopup: no prefab for {0}", popupPath);
                return null;
            }
            GameObject go = NGUITools.AddChild(PopupRoot.gameObject, prefab);
            go.SetActive(true);
            Popup popup = go.GetComponent<Popup>();
            if (popup == null)
            {
                D.error("UIManager.OpenPopup: {0} is not a Popup", popupPath);
                Destroy(go);
                return null;
            }

            int depth = POPUP_DEPTH;
            if (_popups.Count > 0)
            {
                Popup top = _popups[_popups.Count - 1];
                depth = top.basePanelDepth + top.DepthSpan + 2;
            }
            popup.uiPath = popupPath;
            popup.ID = ++_popupSerial;
            popup.SetBaseDepth(depth);
            _popups.Add(popup);
            popupZBlockDepth = depth - 1;

            popup.uiAutoOpened = UICamera.currentTouch == null;

            // A popup may close itself while it opens; the later steps are then skipped.
            Popup opening = _opening;
            _opening = popup;
            popup.DoCreate(param);
            if (_popups.Contains(popup))
            {
                popup.DoOpen(param);
            }
            _opening = opening;
            if (_popups.Contains(popup))
            {
                popup.DoShow(param);
            }
            if (popup != null)
            {
                OperationTrace.TraceOpenPage(go.name, popup.uiAutoOpened, popup.BIParameter);
            }
            return popup;
        }

        /// <summary>
        /// Closes the popup with that id: OnHide, OnClose, then it is destroyed.
        /// </summary>
        public void ClosePopup(int id, UIControler.UIParameter param = null)
        {
            int index = _popups.FindIndex(p => p.ID == id);
            if (index < 0)
            {
                return;
            }
            Popup popup = _popups[index];
            _popups.RemoveAt(index);
            if (popup != null)
            {
                CloseEntry(popup, param, true);
                if (popup.onPriorityClose != null)
                {
                    popup.onPriorityClose(popup);
                }
                Destroy(popup.gameObject);
            }
            popupZBlockDepth = _popups.Count > 0 ? _popups[_popups.Count - 1].basePanelDepth - 1 : POPUP_DEPTH - 1;
            CheckWindowClear();
        }

        public void CloseTopPopup(UIControler.UIParameter param = null)
        {
            if (_popups.Count > 0)
            {
                ClosePopup(_popups[_popups.Count - 1].ID, param);
            }
        }

        public void CloseAllPopup(UIControler.UIParameter param = null)
        {
            int index;
            while ((index = _popups.FindLastIndex(p => p != _opening)) >= 0)
            {
                ClosePopup(_popups[index].ID, param);
            }
        }

        public bool IsTopPopup(int id)
        {
            return _popups.Count > 0 && _popups[_popups.Count - 1].ID == id;
        }

        /// <summary>
        /// Two-button (or one-button, ButtonState.OK_CENTER) confirmation box. The callbacks belong
        /// to the left button, the right button and the close button.
        /// </summary>
        public Popup ShowConfirmationBox(string title, string content, string leftButtonText, string rightButtonText,
            ChooseConfirmationBox.ButtonState buttonState = ChooseConfirmationBox.ButtonState.OK_CENTER,
            Action leftCallback = null, Action rightCallback = null, Action closeCallback = null)
        {
            ChooseConfirmationBox.Parameter param = new ChooseConfirmationBox.Parameter();
            param.title = title;
            param.message = content;
            param.yesOrOklabel_left = leftButtonText;
            param.nolabel_right = rightButtonText;
            param.buttonState = buttonState;
            param.yesOrOkHandler_left = leftCallback;
            param.yesOrOkHandler_right = rightCallback;
            param.closeHandler = closeCallback;
            return OpenPopup("ChooseConfirmationBox", param);
        }

        /// <summary>
        /// Opens the message box unless the player chose not to see the one with pp.key again; in
        /// that case its left button's action runs at once.
        /// </summary>
        public void OpenIgnorableMessageBox(IgnorableMessageBoxPopup.Parameter pp)
        {
            if (IgnorableMessageBoxPopup.IsIgnored(pp.key))
            {
                if (pp.onLeftBtnClick != null)
                {
                    pp.onLeftBtnClick();
                }
                return;
            }
            OpenPopup("IgnorableMessageBoxPopup", pp);
        }

        /// <summary>
        /// Lists the benefits an equipment change adds and removes in a toast.
        /// </summary>
        public void ShowEquipmentSuitBenefitChangeTip(List<Benefits.BenefitValuePair> addedBenefits, List<Benefits.BenefitValuePair> removedBenefits,
            ConfigEquipmentSuitEnhanceInfo addedSuitEnhance, ConfigEquipmentSuitEnhanceInfo removedSuitEnhance)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            if (addedBenefits != null)
            {
                for (int i = 0; i < addedBenefits.Count; i++)
                {
                    AppendBenefit(text, addedBenefits[i], 1);
                }
            }
            if (removedBenefits != null)
            {
                for (int i = 0; i < removedBenefits.Count; i++)
                {
                    AppendBenefit(text, removedBenefits[i], -1);
                }
            }
            AppendSuitEnhance(text, addedSuitEnhance, 1);
            AppendSuitEnhance(text, removedSuitEnhance, -1);
            if (text.Length > 0)
            {
                toast.Show(text.ToString(), null, 3f, false);
            }
        }

        private static void AppendBenefit(System.Text.StringBuilder text, Benefits.BenefitValuePair pair, int sign)
        {
            if (pair == null || pair.propertyDefinition == null)
            {
                return;
            }
            if (text.Length > 0)
            {
                text.Append('\n');
            }
            text.Append(pair.propertyDefinition.Name);
            text.Append(' ');
            text.Append(pair.propertyDefinition.ConvertToDisplayString(sign * pair.value, true, true));
        }

        private static void AppendSuitEnhance(System.Text.StringBuilder text, ConfigEquipmentSuitEnhanceInfo info, int sign)
        {
            if (info == null)
            {
                return;
            }
            if (text.Length > 0)
            {
                text.Append('\n');
            }
            text.Append(Utils.XLAT(info.ID));
            text.Append(sign > 0 ? " +" : " -");
            text.Append(Mathf.RoundToInt(info.enhanceValue * 100f));
            text.Append('%');
        }

        #endregion

        #region blockers

        /// <summary>
        /// Shows the system blocker of that name (prefab under BLOCKER_PATH) above everything,
        /// opened with param.
        /// </summary>
        public void ShowSystemBlocker(string blockerName, UIControler.UIParameter param = null)
        {
            SystemBlocker blocker = GetOrCreateBlocker(blockerName, param);
            if (blocker == null)
            {
                return;
            }
            if (blocker.IsOpened)
            {
                blocker.DoClose(null);
            }
            blocker.transform.SetAsLastSibling();
            blocker.DoOpen(param);
            if (blocker.IsOpened)
            {
                blocker.DoShow(param);
            }
        }

        public void HideSystemBlocker(string blockerName, UIControler.UIParameter param = null)
        {
            SystemBlocker blocker;
            if (_blockers.TryGetValue(blockerName, out blocker) && blocker != null)
            {
                blocker.DoClose(param);
                blocker.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The blocker's object while it is shown, else null.
        /// </summary>
        public GameObject GetBlocker(string blockerName)
        {
            SystemBlocker blocker;
            if (_blockers.TryGetValue(blockerName, out blocker) && blocker != null && blocker.IsOpened)
            {
                return blocker.gameObject;
            }
            return null;
        }

        /// <summary>
        /// The network error box; like ShowConfirmationBox, but shown as a blocker above
        /// everything.
        /// </summary>
        public void ShowNetErrorBox(string title, string content, string leftButtonText, string rightButtonText,
            NetErrorBlocker.ButtonState buttonState = NetErrorBlocker.ButtonState.OK_CENTER,
            Action leftCallback = null, Action rightCallback = null, Action closeCallback = null)
        {
            NetErrorBlocker.Parameter param = new NetErrorBlocker.Parameter();
            param.title = title;
            param.content = content;
            param.leftButtonText = leftButtonText;
            param.rightButtonText = rightButtonText;
            param.buttonState = buttonState;
            param.leftCallback = leftCallback;
            param.rightCallback = rightCallback;
            param.closeCallback = closeCallback;
            ShowSystemBlocker("NetErrorBlocker", param);
        }

        /// <summary>
        /// A plain full-screen cover that swallows touches until HideManualBlocker.
        /// </summary>
        public void ShowManualBlocker()
        {
            if (_manualBlocker == null)
            {
                _manualBlocker = CreateCover("ManualBlocker", MANUAL_BLOCKER_DEPTH);
            }
            _manualBlocker.SetActive(true);
        }

        public void HideManualBlocker()
        {
            if (_manualBlocker != null)
            {
                _manualBlocker.SetActive(false);
            }
        }

        public void DisableUI2DTouchAndMouse()
        {
            SetUITouch(false);
        }

        public void EnableUI2DTouchAndMouse()
        {
            SetUITouch(true);
        }

        private void SetUITouch(bool enable)
        {
            UICamera uiCamera = ui2DCamera.GetComponent<UICamera>();
            if (uiCamera != null)
            {
                uiCamera.enabled = enable;
            }
        }

        private SystemBlocker GetOrCreateBlocker(string blockerName, UIControler.UIParameter param)
        {
            SystemBlocker blocker;
            if (_blockers.TryGetValue(blockerName, out blocker) && blocker != null)
            {
                return blocker;
            }
            GameObject prefab = AssetManager.Instance.HandyLoad(BLOCKER_PATH + blockerName, typeof(GameObject)) as GameObject;
            if (prefab == null)
            {
                D.error("UIManager.ShowSystemBlocker: no prefab for {0}", blockerName);
                return null;
            }
            GameObject go = NGUITools.AddChild(BlockerRoot.gameObject, prefab);
            go.SetActive(true);
            blocker = go.GetComponent<SystemBlocker>();
            if (blocker == null)
            {
                D.error("UIManager.ShowSystemBlocker: {0} is not a SystemBlocker", blockerName);
                Destroy(go);
                return null;
            }
            blocker.uiPath = blockerName;
            SetPanelDepths(go, BLOCKER_DEPTH);
            _blockers[blockerName] = blocker;
            blocker.DoCreate(param);
            return blocker;
        }

        #endregion

        #region toasts and circles

        public void ShowBasicToast(string toastId)
        {
            ToastManager.Instance.AddBasicToast(toastId);
        }

        public void CloseCityTouchCircle()
        {
            CityTouchCircle circle = CityTouchCircle.Instance;
            if (circle != null)
            {
                circle.Close();
            }
        }

        public void CloseKingdomTouchCircle()
        {
            KingdomTouchCircle circle = KingdomTouchCircle.Instance;
            if (circle != null)
            {
                circle.Close();
            }
        }

        /// <summary>
        /// Moves the world map to the march and opens the touch circle where it is heading.
        /// </summary>
        public void OpenKingdomArmyCircle(long marchId, Action onOpened)
        {
            DB.MarchData march = DB.DBManager.inst.DB_March.Get(marchId);
            if (march == null || !PVPSystem.Instance.IsAvailable)
            {
                return;
            }
            CloseKingdomTouchCircle();
            PVPSystem.Instance.Map.GotoLocation(march.targetLocation, false);
            PVPSystem.Instance.Map.ShowCircleAt(march.targetLocation);
            if (onOpened != null)
            {
                onOpened();
            }
        }

        #endregion

        /// <summary>
        /// Puts the panels of a screen at baseDepth and above, keeping their order.
        /// </summary>
        private static void SetPanelDepths(GameObject go, int baseDepth)
        {
            UIPanel[] panels = go.GetComponentsInChildren<UIPanel>(true);
            int lowest = int.MaxValue;
            for (int i = 0; i < panels.Length; i++)
            {
                lowest = Mathf.Min(lowest, panels[i].depth);
            }
            for (int i = 0; i < panels.Length; i++)
            {
                panels[i].depth = baseDepth + panels[i].depth - lowest;
            }
        }

        private void CheckWindowClear()
        {
            if (_dialogStack.Count == 0 && _popups.Count == 0 && OnWindowClear != null)
            {
                OnWindowClear();
            }
        }
    }
}
