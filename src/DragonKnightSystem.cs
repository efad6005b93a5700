using DB;
using UnityEngine;

/// <summary>
/// The dragon knight dungeon mode. SetData takes the dungeon (or arena) data before the game switches
/// to the mode; Setup loads the scene root and reads the maze, Show brings up the room HUD and
/// enters the knight's room; Hide and Shutdown leave the mode (the fight stops, the scene goes).
/// </summary>
public class DragonKnightSystem
{
    private static DragonKnightSystem _instance;

    public static DragonKnightSystem Instance
    {
        get
        {
            if (_instance == null)
                _instance = new DragonKnightSystem();
            return _instance;
        }
    }

    private DragonKnightDungeonData _data;
    private DragonKnightController _controller;
    private RoomManager _roomManager = new RoomManager();

    public DragonKnightController Controller
    {
        get { return _controller; }
    }

    public RoomManager RoomManager
    {
        get { return _roomManager; }
    }

    /// <summary>
    /// The mode's scene is loaded and its HUDs can be used.
    /// </summary>
    public bool IsReady
    {
        get { return _controller != null; }
    }

    public void SetData(DragonKnightDungeonData data)
    {
        _data = data;
    }

    public void Setup()
    {
        if (_controller == null)
        {
            GameObject prefab = AssetManager.Instance.HandyLoad(DragonKnightController.ASSET_PATH, null) as GameObject;
            GameObject root = prefab != null ? Object.Instantiate(prefab) : new GameObject("DragonKnightController");
            root.name = "DragonKnightController";
            _controller = root.GetComponent<DragonKnightController>();
            if (_controller == null)
                _controller = root.AddComponent<DragonKnightController>();
        }
        if (_data == null)
            _data = DBManager.inst.DB_DragonKnightDungeon.Get(PlayerData.inst.uid);
        _roomManager = new RoomManager();
        _roomManager.SetMazeData(_data);
    }

    public void Show()
    {
        if (_controller == null)
            return;
        _controller.gameObject.SetActive(true);
        if (_controller.BattleHud != null)
        {
            _controller.BattleHud.gameObject.SetActive(true);
            _controller.BattleHud.HideSpeedAndQuickBattle();
            _controller.BattleHud.ShowBagAndItems();
        }
        if (_controller.RoomHud != null)
            _controller.RoomHud.Show();
        _roomManager.StartSearch();
    }

    public void Hide()
    {
        if (_controller == null)
            return;
        if (_controller.RoomHud != null)
            _controller.RoomHud.Hide();
        _controller.gameObject.SetActive(false);
    }

    public void Shutdown()
    {
        BattleManager.Instance.Shutdown();
        if (_controller != null)
        {
            if (_controller.BattleScene != null)
                _controller.BattleScene.Shutdown();
            Object.Destroy(_controller.gameObject);
            _controller = null;
        }
        _data = null;
        _roomManager = new RoomManager();
    }
}
