/*
 * A lazily created singleton loads and instantiates the PVP map prefab, hands the map data to its
 * PVPController, and adds a hidden hint marker under the controller's map. Setup always calls
 * Shutdown first, so calling it again destroys the previous instance before building a new one.
 * Show, Hide and the pass-through properties reach into _root or _controller, so they need Setup
 * to have run.
 */
using UnityEngine;
using DB;
using Troops;
using Kopio.JsonContracts;

public class PVPSystem
{
    GameObject _root;
    PVPController _controller;

    DynamicMapData _mapData;

    HintPrefab _hintObject;

    static PVPSystem _instance;

    public static PVPSystem Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new PVPSystem();
            }

            return _instance;
        }
    }

    public bool IsAvailable
    {
        // Uses Unity's object-to-bool conversion, so it is false before Setup and after Shutdown
        // clears the field.
        get { return _root; }
    }

    public bool IsReady
    {
        get { return _controller.IsReady; }
    }

    public PVPMap Map
    {
        get { return _controller.Map; }
    }

    public TroopViewPool troopViewManager
    {
        get { return _controller.troopViewManager; }
    }

    public PVPController Controller
    {
        get { return _controller; }
    }

    public void Setup(DynamicMapData mapData)
    {
        Shutdown();

        _mapData = mapData;


        _root = AssetManager.Instance.HandyLoad("Prefab/Kingdom/PVPSystem", null) as GameObject;
        // The loaded prefab reference is replaced by its instance; only the instance is later
        // destroyed.
        _root = GameObject.Instantiate(_root);

        _controller = _root.GetComponent<PVPController>();
        _controller.Setup(mapData);

        var hintObj = AssetManager.Instance.HandyLoad("Prefab/Kingdom/KingdomHint", null) as GameObject;
        var obj = GameObject.Instantiate(hintObj);
        // Passing false keeps the hint's local transform, so it is placed in the map's space.
        obj.transform.SetParent(_controller.Map.transform, false);
        obj.transform.localScale = Vector3.one;

        _hintObject = obj.GetComponent<HintPrefab>();
        _hintObject.Init(0);

        _hintObject.gameObject.SetActive(false);
        UI.UIManager.inst.tileCamera.gameObject.SetActive(true);
    }

    public void ShowHintObject(Transform target)
    {
        // The hint follows the target only when it has a PositionAutoTrace; otherwise it is just
        // shown where it was.
        PositionAutoTrace trace = _hintObject.GetComponent<PositionAutoTrace>();
        if (trace)
        {
            trace.SetTarget(target);
        }
        _hintObject.gameObject.SetActive(true);
    }

    public void HideHintObject()
    {
        _hintObject.gameObject.SetActive(false);
    }

    public void Shutdown()
    {
        UI.UIManager.inst.tileCamera.gameObject.SetActive(false);

        if (_controller)
        {
            _controller.Shutdown();
        }

        if (_root)
        {
            GameObject.Destroy(_root);
        }

        _root = null;
        _controller = null;

        _mapData = null;
    }

    public void Show(bool focus = true)
    {
        _root.SetActive(true);
        _controller.Show(focus);
    }

    public void Hide()
    {
        _root.SetActive(false);
        _controller.Hide();
    }
}
