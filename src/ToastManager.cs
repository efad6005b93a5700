using System.Collections.Generic;
using UnityEngine;
using UI;

/// <summary>
/// Queue of the sliding toasts. A toast names its kind ("BASIC_TOAST" is the StandardToast) and
/// carries the data its ToastDialog shows; higher priority plays first, equal ones in order. One
/// plays at a time; a new toast makes the playing one finish quickly.
/// </summary>
public class ToastManager : MonoBehaviour
{
    public const string BASIC_TOAST = "BASIC_TOAST";

    private const string TOAST_PATH = "Prefab/UI/Toast/";

    /// <summary>
    /// A queued toast; SetPriority moves it in the queue.
    /// </summary>
    public class ToastRequest
    {
        public string type;
        public object args;
        public int priority;
        internal long order;

        public ToastRequest SetPriority(int value)
        {
            priority = value;
            return this;
        }
    }

    private static ToastManager _instance;

    private readonly List<ToastRequest> _queue = new List<ToastRequest>();

    private readonly Dictionary<string, ToastDialog> _dialogs = new Dictionary<string, ToastDialog>();

    private ToastDialog _current;

    private long _serial;

    public static ToastManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("ToastManager");
                go.transform.parent = UIManager.inst.ui2DOverlayCamera.transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
                go.layer = UIManager.inst.gameObject.layer;
                _instance = go.AddComponent<ToastManager>();
            }
            return _instance;
        }
    }

    public ToastRequest AddToast(string type, object args)
    {
        ToastRequest request = new ToastRequest();
        request.type = type;
        request.args = args;
        request.order = ++_serial;
        _queue.Add(request);
        if (_current != null && _current.isplaying)
        {
            _current.Interrupted();
        }
        return request;
    }

    /// <summary>
    /// The toast of the config table entry toastId; paras are pairs of placeholder name and value
    /// for its text. An id missing from the table is shown as it is.
    /// </summary>
    public ToastRequest AddBasicToast(string toastId, params string[] paras)
    {
        ToastData data = ConfigManager.inst.DB_Toast.GetData(toastId);
        if (data == null)
        {
            data = new ToastData();
            data.id = toastId;
            data.title = string.Empty;
            data.content = toastId;
        }
        Dictionary<string, string> para = null;
        if (paras != null && paras.Length > 1)
        {
            para = new Dictionary<string, string>();
            for (int i = 0; i + 1 < paras.Length; i += 2)
            {
                para[paras[i]] = paras[i + 1];
            }
        }
        return AddToast(BASIC_TOAST, new ToastArgs(data, para));
    }

    /// <summary>
    /// A toast with an icon, a title and a text of its own.
    /// </summary>
    public ToastRequest AddBasicToast(string icon, string title, string content)
    {
        ToastData data = new ToastData();
        data.icon = icon;
        data.title = title;
        data.content = content;
        return AddToast(BASIC_TOAST, new ToastArgs(data, null));
    }

    void Update()
    {
        if (_current != null)
        {
            if (!_current.played)
            {
                return;
            }
            NGUITools.SetActive(_current.gameObject, false);
            _current = null;
        }
        if (_queue.Count == 0)
        {
            return;
        }
        ToastRequest next = _queue[0];
        for (int i = 1; i < _queue.Count; i++)
        {
            ToastRequest r = _queue[i];
            if (r.priority > next.priority || (r.priority == next.priority && r.order < next.order))
            {
                next = r;
            }
        }
        _queue.Remove(next);
        ToastDialog dialog = GetDialog(next.type);
        if (dialog == null)
        {
            return;
        }
        _current = dialog;
        NGUITools.SetActive(dialog.gameObject, true);
        dialog.Init();
        dialog.SeedData(next.args);
        if (_queue.Count > 0)
        {
            dialog.FastPlay();
        }
        else
        {
            dialog.Play();
        }
    }

    private ToastDialog GetDialog(string type)
    {
        ToastDialog dialog;
        if (_dialogs.TryGetValue(type, out dialog) && dialog != null)
        {
            return dialog;
        }
        string prefabName = type == BASIC_TOAST ? "StandardToast" : type;
        GameObject prefab = AssetManager.Instance.HandyLoad(TOAST_PATH + prefabName, typeof(GameObject)) as GameObject;
        if (prefab == null)
        {
            D.error("ToastManager: no toast {0}", type);
            return null;
        }
        GameObject go = NGUITools.AddChild(gameObject, prefab);
        dialog = go.GetComponent<ToastDialog>();
        if (dialog == null)
        {
            D.error("ToastManager: {0} is not a toast", prefabName);
            Destroy(go);
            return null;
        }
        _dialogs[type] = dialog;
        return dialog;
    }
}
