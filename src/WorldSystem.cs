/*
 * Switches the game between its city or PVP view and the world server map. Create builds a single
 * instance from two prefabs under the UI root. EnterWorldSystem initialises world data, map and
 * server list, hides the current scene and turns the tile camera on. ExitWorldSystem undoes this,
 * restores the previous scene and destroys the objects. The server list is filled once
 * WorldMapData reports its initialisation finished, and Create must run again after each exit
 * because exit clears the singleton.
 */
using UnityEngine;
using UI;

public class WorldSystem : MonoBehaviour
{
    public enum State
    {
        List,
        Relocation
    }

    public State DisplayState { get; private set;}

    public WorldMap WMap;
    PublicHUD _hud;
    WorldServerView serverView;
    Vector3 cachePosition;
    Rect cacheBound;

    static WorldSystem _singleton;
    public static WorldSystem Instance
    {
        get { return _singleton; }
    }

    public static WorldSystem Create()
    {
        // Only the first call loads the prefabs; later calls return the same instance until
        // ExitWorldSystem clears it. Without UIManager, the root is looked up by its scene path.
        if (null == _singleton)
        {
            GameObject parent = null;
            if (UIManager.inst != null)
            {
                parent = UIManager.inst.uiRoot.gameObject;
            }
            else
            {
                parent = GameObject.Find("/UIManager/UI Root");
            }
            

            GameObject _WorldSystem = NGUITools.AddChild(parent, AssetManager.Instance.HandyLoad("Prefab/World/WorldSystem", null) as GameObject);
            _singleton = _WorldSystem.GetComponent<WorldSystem>();

            GameObject _ListView = NGUITools.AddChild(parent, AssetManager.Instance.HandyLoad("Prefab/World/ServerListView", null) as GameObject);
            _singleton.serverView = _ListView.GetComponent<WorldServerView>();
        }

        return _singleton;
    }

    public void EnterWorldSystem(State state)
    {
        DisplayState = state;

        WorldMapData.Instance.Initialize();
        WorldMapData.Instance.onDataInitFinished += OnDataReady;
        WMap.Init();
        serverView.Init();

        _hud = UIManager.inst.publicHUD;
        if (_hud != null)
        {
            _hud.SwitchToPart(GAME_LOCATION.WORLD);
        }

        if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode)
        {
            //Hide PVP scene
            if (UIManager.inst.tileCamera != null)
            {
                // The PVP camera position and bounds are saved so exit can put them back; the
                // camera is then aimed at the origin.
                cachePosition = UIManager.inst.tileCamera.transform.position;
                cacheBound = UIManager.inst.tileCamera.Boundary;
                UIManager.inst.tileCamera.SetTargetLookPosition(Vector3.zero);
            }

            PVPSystem.Instance.Hide();
        }
        else if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode)
        {
            //Hide City scene
            CitadelSystem.inst.Hide();
        }

        if (UIManager.inst.tileCamera != null)
        {
            UIManager.inst.tileCamera.gameObject.SetActive(true);
        }
    }

    public void ExitWorldSystem()
    {
        WorldMapData.Instance.onDataInitFinished -= OnDataReady;
        WorldMapData.Instance.Dispose();
        WMap.Dispose();
        serverView.Dispose();

        if (GameEngine.IsAvailable)
        {
            if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode)
            {
                // A zero cachePosition is read as nothing saved, which is also its value if PVP
                // mode was never entered, so the camera is left as it is.
                if (UIManager.inst.tileCamera != null && cachePosition != Vector3.zero)
                {
                    UIManager.inst.tileCamera.transform.position = cachePosition;
                    UIManager.inst.tileCamera.Boundary = cacheBound;

                }
                PVPSystem.Instance.Show(true);

            }
            else if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode)
            {
                // The citadel is shown again through its coroutine with an empty completion
                // callback, and the HUD and tile camera return to city settings. This relies on
                // _hud having been set by EnterWorldSystem.
                CitadelSystem.inst.StartCoroutine(CitadelSystem.inst.Show(delegate ()
                {

                }));

                _hud.SwitchToPart(GAME_LOCATION.CITY);
                UIManager.inst.tileCamera.gameObject.SetActive(false);
            }

        }

        // The objects are destroyed and the singleton cleared even when the engine is no longer
        // available.
        GameObject.Destroy(serverView.gameObject);
        GameObject.Destroy(WMap.gameObject);
        GameObject.Destroy(gameObject);

        _singleton = null;
    }

    /// <summary>
    /// Data Init Finished
    /// </summary>
    private void OnDataReady()
    {
        serverView.SetData();
    }

}
