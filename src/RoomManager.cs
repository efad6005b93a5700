using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;

/// <summary>
/// The dragon knight dungeon maze and the knight's way through it. SetMazeData reads the maze of
/// the dungeon data (its "maze" table: "x"/"y" of the knight's room and "floors": {floor:
/// {"level_id", "rooms": [room]}}, the current floor being the data's CurrentLevel); data of
/// another player (arena) becomes a single arena room against that player.
/// Entering a room searches it and runs its event: a fight (monsters, boss, another knight, the
/// arena) or what a registered processor shows (buff, chest, raid chest, empty room). When the event
/// is done the knight may move on through the room's doors, or down the stairs of the exit room;
/// after a lost fight it is sent back to the room it came from. Moves are reported with
/// "DragonKnight:dungeonGo", going down with "DragonKnight:toDungeonNextLevel".
/// </summary>
public class RoomManager
{
    public const int GRID_SIZE = 4;

    public event Action<bool> OnMoveToNextFloorEnabled;
    public event Action<bool, bool, bool, bool> OnMoveToOtherRoomEnabled;
    public event Action<Room> OnRoomSearched;
    public event Action<Room, Room> OnBacktoPreviousRoom;
    public event Action<bool> OnMinimapEnabled;
    public event Action<bool> OnFloorEnabled;
    public event Action<bool> OnTimeEnabled;
    public event Action<Room> OnRoomEventComplete;

    private DragonKnightDungeonData _data;
    private Dictionary<long, Room[,]> _floors = new Dictionary<long, Room[,]>();
    private Dictionary<RoomEventType, IRoomEventProcessor> _processors = new Dictionary<RoomEventType, IRoomEventProcessor>();
    private long _currentFloor;
    private int _startX;
    private int _startY;
    private Room _currentRoom;
    private Room _previousRoom;
    private RoomEventType _processing = RoomEventType.None;
    private bool _isArena;

    public DragonKnightDungeonData CurrentDragonKnightDungeonData
    {
        get { return _data; }
    }

    public Room CurrentRoom
    {
        get { return _currentRoom; }
    }

    public long CurrentFloor
    {
        get { return _currentFloor; }
    }

    public bool IsArena
    {
        get { return _isArena; }
    }

    #region maze data

    public void SetMazeData(DragonKnightDungeonData data)
    {
        _data = data;
        _floors.Clear();
        _currentRoom = null;
        _previousRoom = null;
        _processing = RoomEventType.None;
        if (data == null)
            return;

        _isArena = PlayerData.inst != null && data.UserId != PlayerData.inst.uid;
        if (_isArena)
        {
            BuildArena(data);
            return;
        }

        _currentFloor = data.CurrentLevel > 0 ? data.CurrentLevel : 1;
        ReadMaze(data.Maze);
        if (!_floors.ContainsKey(_currentFloor))
            _floors[_currentFloor] = CreateFloor(_currentFloor, data.LevelId, null);
    }

    /// <summary>
    /// Reads the maze again after the dungeon changed, staying in the current room.
    /// </summary>
    public void SyncMazeData(DragonKnightDungeonData data)
    {
        Room current = _currentRoom;
        RoomEventType processing = _processing;
        SetMazeData(data);
        if (current != null)
        {
            Room room = GetRoomByPosition(current.Floor, current.RoomX, current.RoomY);
            if (room != null)
                _currentRoom = room;
        }
        _processing = processing;
    }

    private void ReadMaze(Hashtable maze)
    {
        _startX = 0;
        _startY = 0;
        if (maze == null)
            return;
        DatabaseTools.UpdateData(maze, "x", ref _startX);
        DatabaseTools.UpdateData(maze, "y", ref _startY);
        Hashtable floors = maze["floors"] as Hashtable;
        if (floors == null)
            return;
        foreach (DictionaryEntry entry in floors)
        {
            long floor;
            Hashtable floorData = entry.Value as Hashtable;
            if (!long.TryParse(entry.Key.ToString(), out floor) || floorData == null)
                continue;
            long levelId = _data.LevelId;
            DatabaseTools.UpdateData(floorData, "level_id", ref levelId);
            _floors[floor] = CreateFloor(floor, levelId, floorData["rooms"] as ArrayList);
        }
    }

    private static Room[,] CreateFloor(long floor, long levelId, ArrayList rooms)
    {
        Room[,] grid = new Room[GRID_SIZE, GRID_SIZE];
        if (rooms != null)
        {
            foreach (object entry in rooms)
            {
                Room room = new Room();
                room.Decode(entry as Hashtable);
                if (room.RoomX < 0 || room.RoomX >= GRID_SIZE || room.RoomY < 0 || room.RoomY >= GRID_SIZE)
                    continue;
                room.Floor = floor;
                room.FloorInternalId = levelId;
                grid[room.RoomX, room.RoomY] = room;
            }
        }
        else
        {
            for (int x = 0; x < GRID_SIZE; x++)
            {
                for (int y = 0; y < GRID_SIZE; y++)
                    grid[x, y] = new Room { Floor = floor, FloorInternalId = levelId, RoomX = x, RoomY = y };
            }
        }
        Link(grid);
        return grid;
    }

    /// <summary>
    /// Neighbouring rooms are joined where both have the door.
    /// </summary>
    private static void Link(Room[,] grid)
    {
        for (int x = 0; x < GRID_SIZE; x++)
        {
            for (int y = 0; y < GRID_SIZE; y++)
            {
                Room room = grid[x, y];
                if (room == null)
                    continue;
                Room left = x > 0 ? grid[x - 1, y] : null;
                Room right = x < GRID_SIZE - 1 ? grid[x + 1, y] : null;
                Room forward = y < GRID_SIZE - 1 ? grid[x, y + 1] : null;
                Room backward = y > 0 ? grid[x, y - 1] : null;
                room.LeftRoom = left != null && room.HasDoor(Room.DOOR_LEFT) && left.HasDoor(Room.DOOR_RIGHT) ? left : null;
                room.RightRoom = right != null && room.HasDoor(Room.DOOR_RIGHT) && right.HasDoor(Room.DOOR_LEFT) ? right : null;
                room.ForwardRoom = forward != null && room.HasDoor(Room.DOOR_FORWARD) && forward.HasDoor(Room.DOOR_BACKWARD) ? forward : null;
                room.BackwardRoom = backward != null && room.HasDoor(Room.DOOR_BACKWARD) && backward.HasDoor(Room.DOOR_FORWARD) ? backward : null;
            }
        }
    }

    private void BuildArena(DragonKnightDungeonData data)
    {
        _currentFloor = 1;
        _startX = 0;
        _startY = 0;
        Room room = new Room();
        room.Floor = 1;
        room.FloorInternalId = data.LevelId;
        room.RoomType = "arena";
        room.AllPlayer.Add(data.UserId);
        List<long> skills = new List<long>();
        for (int slot = 1; slot <= 3; slot++)
        {
            long skillId = data.AssignedSkill.GetTalentSkill(slot);
            if (skillId > 0)
                skills.Add(skillId);
        }
        room.PlayerSkills[data.UserId] = skills;
        Room[,] grid = new Room[GRID_SIZE, GRID_SIZE];
        grid[0, 0] = room;
        _floors[1] = grid;
    }

    public Room GetRoomByPosition(long floor, int x, int y)
    {
        Room[,] grid;
        if (!_floors.TryGetValue(floor, out grid) || x < 0 || x >= GRID_SIZE || y < 0 || y >= GRID_SIZE)
            return null;
        return grid[x, y];
    }

    public int GetSearchedRoomCount(long floor)
    {
        Room[,] grid;
        if (!_floors.TryGetValue(floor, out grid))
            return 0;
        int count = 0;
        foreach (Room room in grid)
        {
            if (room != null && room.IsSearched)
                count++;
        }
        return count;
    }

    /// <summary>
    /// The room next to the current one (floorDelta is kept for the callers' signature; rooms of
    /// another floor are reached by the stairs), or null when there is no door that way.
    /// </summary>
    public Room GetNextRoom(int floorDelta, int dx, int dy)
    {
        if (_currentRoom == null)
            return null;
        if (dx < 0)
            return _currentRoom.LeftRoom;
        if (dx > 0)
            return _currentRoom.RightRoom;
        if (dy > 0)
            return _currentRoom.ForwardRoom;
        if (dy < 0)
            return _currentRoom.BackwardRoom;
        return _currentRoom;
    }

    #endregion

    #region moving

    public void SetRoomEventProcessor(RoomEventType type, IRoomEventProcessor processor)
    {
        if (processor == null)
            _processors.Remove(type);
        else
            _processors[type] = processor;
    }

    public RoomEventType GetCurrentProcessingEventType()
    {
        return _processing;
    }

    /// <summary>
    /// Enters the knight's room of the maze (or the arena).
    /// </summary>
    public void StartSearch()
    {
        bool dungeon = !_isArena;
        if (OnMinimapEnabled != null)
            OnMinimapEnabled(dungeon);
        if (OnFloorEnabled != null)
            OnFloorEnabled(dungeon);
        if (OnTimeEnabled != null)
            OnTimeEnabled(dungeon);
        Room room = GetRoomByPosition(_currentFloor, _startX, _startY);
        if (room == null)
            return;
        SearchRoom(room, false);
    }

    public void MoveToNextRoom(int dx, int dy)
    {
        Room next = GetNextRoom(0, dx, dy);
        if (next == null)
            return;
        _previousRoom = _currentRoom;
        SendGo(next, () => SearchRoom(next, false));
    }

    public void SearchRoom(long floor, int x, int y)
    {
        Room room = GetRoomByPosition(floor, x, y);
        if (room != null)
            SearchRoom(room, false);
    }

    /// <summary>
    /// Makes the room the current one, marks it searched and runs its event. A quick move (to an
    /// already searched room) only shows the room.
    /// </summary>
    public void SearchRoom(Room room, bool quickMove)
    {
        if (room == null)
            return;
        if (_currentRoom != null && _currentRoom != room)
            _previousRoom = _currentRoom;
        _currentRoom = room;
        _currentFloor = room.Floor;
        room.IsSearched = true;
        if (OnRoomSearched != null)
            OnRoomSearched(room);
        ProcessRoomEvent(room);
    }

    /// <summary>
    /// Tells the server the knight's way to the target room (nothing to tell without a target),
    /// then continues.
    /// </summary>
    public void SyncSearchPathToServer(Action onComplete, Room target)
    {
        if (target == null || _isArena)
        {
            if (onComplete != null)
                onComplete();
            return;
        }
        SendGo(target, onComplete);
    }

    private void SendGo(Room target, Action onComplete)
    {
        if (_isArena)
        {
            if (onComplete != null)
                onComplete();
            return;
        }
        Hashtable postData = new Hashtable();
        postData["floor"] = target.Floor;
        postData["x"] = target.RoomX;
        postData["y"] = target.RoomY;
        MessageHub.inst.GetPortByAction("DragonKnight:dungeonGo").SendRequest(postData, (ret, data) =>
        {
            if (ret)
            {
                if (onComplete != null)
                    onComplete();
            }
            else
            {
                EnableMoves();
            }
        }, true);
    }

    /// <summary>
    /// Down the stairs: the server opens the next floor, whose maze then replaces this one.
    /// </summary>
    public void RequestMoveToNextFloor()
    {
        MessageHub.inst.GetPortByAction("DragonKnight:toDungeonNextLevel").SendRequest(null, (ret, data) =>
        {
            if (!ret)
            {
                EnableMoves();
                return;
            }
            SetMazeData(DBManager.inst.DB_DragonKnightDungeon.Get(PlayerData.inst.uid));
            StartSearch();
        }, true);
    }

    #endregion

    #region room events

    private RoomEventType GetEventType(Room room)
    {
        if (room.RoomType == "arena" && room.ContainsPlayer())
            return RoomEventType.ArenaEvent;
        if (room.ContainsPlayer())
            return RoomEventType.PVPEvent;
        if (room.ContainsMonsters())
            return RoomEventType.BattleEvent;
        if (room.AllRaidChest.Count > 0)
            return RoomEventType.RaidChestEvent;
        if (room.AllChest.Count > 0)
            return RoomEventType.OpenChestEvent;
        if (room.AllBuff.Count > 0)
            return RoomEventType.BuffEvent;
        return RoomEventType.EmptyEvent;
    }

    private void ProcessRoomEvent(Room room)
    {
        DisableMoves();
        _processing = GetEventType(room);
        switch (_processing)
        {
            case RoomEventType.BattleEvent:
                StartMonsterBattle(room);
                break;
            case RoomEventType.PVPEvent:
            case RoomEventType.ArenaEvent:
                StartPlayerBattle(room);
                break;
            default:
                IRoomEventProcessor processor;
                if (_processors.TryGetValue(_processing, out processor))
                    processor.ProcessRoomEvent(room);
                else
                    CurrentRoomEventCompelted();
                break;
        }
    }

    private void StartMonsterBattle(Room room)
    {
        if (DragonKnightSystem.Instance.IsReady)
            DragonKnightSystem.Instance.Controller.BattleHud.ShowSpeedAndQuickBattle();
        DragonKnightBattleSplashPopup.Parameter param = new DragonKnightBattleSplashPopup.Parameter();
        param.isBoss = room.ContainsBoss();
        param.groupId = room.MonsterGroupId > 0 ? room.MonsterGroupId : 1;
        UIManager.inst.OpenPopup("DragonKnight/DragonKnightBattleSplashPopup", param);
    }

    private void StartPlayerBattle(Room room)
    {
        if (DragonKnightSystem.Instance.IsReady)
        {
            DragonKnightSystem.Instance.Controller.BattleHud.ShowSpeedAndQuickBattle();
            DragonKnightSystem.Instance.Controller.BattleHud.HideBagAndItems();
        }
        List<List<long>> skills = new List<List<long>>();
        for (int i = 0; i < room.AllPlayer.Count; i++)
            skills.Add(room.GetPlayerSkills(room.AllPlayer[i]));
        BattleManager.Instance.SetupPVP(new List<long>(room.AllPlayer), skills);
        BattleManager.Instance.Start();
    }

    /// <summary>
    /// The current room's event is over. The next event of the room (a chest after a fight, ...)
    /// follows; with none left the knight may move on. backToPrevious sends it back to the room it
    /// came from (a lost fight).
    /// </summary>
    public void CurrentRoomEventCompelted(bool backToPrevious = false)
    {
        Room room = _currentRoom;
        _processing = RoomEventType.None;
        if (room == null)
            return;
        if (OnRoomEventComplete != null)
            OnRoomEventComplete(room);

        if (backToPrevious && _previousRoom != null && _previousRoom != room)
        {
            Room from = room;
            Room to = _previousRoom;
            _previousRoom = null;
            if (OnBacktoPreviousRoom != null)
                OnBacktoPreviousRoom(from, to);
            else
                SearchRoom(to, true);
            return;
        }

        RoomEventType next = GetEventType(room);
        if (next != RoomEventType.EmptyEvent && next != RoomEventType.BattleEvent && next != RoomEventType.PVPEvent
            && next != RoomEventType.ArenaEvent && _processors.ContainsKey(next))
        {
            _processing = next;
            _processors[next].ProcessRoomEvent(room);
            return;
        }
        EnableMoves();
    }

    private void DisableMoves()
    {
        if (OnMoveToOtherRoomEnabled != null)
            OnMoveToOtherRoomEnabled(false, false, false, false);
        if (OnMoveToNextFloorEnabled != null)
            OnMoveToNextFloorEnabled(false);
    }

    private void EnableMoves()
    {
        Room room = _currentRoom;
        if (room == null || _isArena)
        {
            DisableMoves();
            return;
        }
        if (OnMoveToOtherRoomEnabled != null)
            OnMoveToOtherRoomEnabled(room.LeftRoom != null, room.RightRoom != null, room.ForwardRoom != null, room.BackwardRoom != null);
        if (OnMoveToNextFloorEnabled != null)
            OnMoveToNextFloorEnabled(room.IsExit);
    }

    #endregion
}
