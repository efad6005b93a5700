/*
 * Draws the minimap as a 4 by 4 grid of room cells with a marker on the current room.
 * UpdateCurrentFloor builds the cells from a template on first use and fills them from the room
 * manager, while UpdateRoom and SetTagPosition update a single cell or the marker. MoveIntoRoom
 * tweens the marker with iTween, and FastMoveTo jumps it with enter and exit effects. Both store a
 * callback that NotifyMoveIntoRoom invokes with _currentRoom when the move ends. Cells are indexed
 * [x, y] by room coordinates.
 */
using System;
using System.Collections;
using UnityEngine;

public class MazeMinimapItem : MonoBehaviour
{
    /// <summary>
    /// 0.3 seconds, the same value as the literal durations used for the marker tween and the fast
    /// move wait.
    /// </summary>
    private const float ANIM_DURATION = 0.3f;

    [SerializeField]
    protected MinimapRoomItem _templateRoomItem;

    [SerializeField]
    protected UIGrid _roomItemContainer;

    [SerializeField]
    protected GameObject _tagCurrentPosition;

    [SerializeField]
    protected GameObject _enterEffectTemplate;

    [SerializeField]
    protected GameObject _exitEffectTemplate;

    /// <summary>
    /// Indexed [RoomX, RoomY]; it stays null until UpdateCurrentFloor creates it, so UpdateRoom,
    /// SetTagPosition and the move methods need that call first.
    /// </summary>
    protected MinimapRoomItem[,] _allRoomItem;

    protected Room _currentRoom;

    protected Action<Room> _onMoveIntoRoomCallback;

    protected GameObject _enterEffect;

    protected GameObject _exitEffect;

    /// <summary>
    /// The templates are hidden so that only their clones are ever shown.
    /// </summary>
    public void Awake()
    {
        _enterEffectTemplate.SetActive(false);
        _exitEffectTemplate.SetActive(false);
    }

    protected void DestoryFastMoveEffect()
    {
        if ((bool)_enterEffect)
        {
            UnityEngine.Object.Destroy(_enterEffect);
            _enterEffect = null;
        }
        if ((bool)_exitEffect)
        {
            UnityEngine.Object.Destroy(_exitEffect);
            _exitEffect = null;
        }
    }

    /// <summary>
    /// Disabling the minimap also destroys any live fast move effects.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        base.gameObject.SetActive(enabled);
        if (!enabled)
        {
            DestoryFastMoveEffect();
        }
    }

    public void FastMoveTo(Room to, Action<Room> callback)
    {
        StartCoroutine(PlayFastMoveToCoroutine(_currentRoom, to, callback));
    }

    /// <summary>
    /// Clears the old effects and stores the callback. When both cells exist, it spawns clones of
    /// the enter and exit effects under the template's parent at the from and to cells, destroys
    /// them after 3 seconds, snaps the marker and adopts the new room. After 0.3 seconds it
    /// notifies with _currentRoom, which is still the from room if a cell was missing.
    /// </summary>
    private IEnumerator PlayFastMoveToCoroutine(Room from, Room to, Action<Room> callback)
    {
        DestoryFastMoveEffect();
        _onMoveIntoRoomCallback = callback;
        MinimapRoomItem roomFrom = _allRoomItem[from.RoomX, from.RoomY];
        MinimapRoomItem roomTo = _allRoomItem[to.RoomX, to.RoomY];
        if ((bool)roomFrom && (bool)roomTo)
        {
            _enterEffect = UnityEngine.Object.Instantiate(_enterEffectTemplate);
            _exitEffect = UnityEngine.Object.Instantiate(_exitEffectTemplate);
            _enterEffect.transform.SetParent(_enterEffectTemplate.transform.parent);
            _exitEffect.transform.SetParent(_exitEffectTemplate.transform.parent);
            _enterEffect.transform.localScale = Vector3.one;
            _enterEffect.transform.position = roomFrom.transform.position;
            _exitEffect.transform.localScale = Vector3.one;
            _exitEffect.transform.position = roomTo.transform.position;
            _enterEffect.SetActive(true);
            _exitEffect.SetActive(true);
            UnityEngine.Object.Destroy(_enterEffect, 3f);
            UnityEngine.Object.Destroy(_exitEffect, 3f);
            _tagCurrentPosition.transform.position = roomTo.transform.position;
            _currentRoom = to;
        }
        yield return new WaitForSeconds(0.3f);
        NotifyMoveIntoRoom(_currentRoom);
    }

    /// <summary>
    /// The callback is replaced even when room is null; in that case nothing moves and no callback
    /// runs. Otherwise the marker tweens linearly for 0.3 seconds, and iTween calls
    /// OnMoveIntoRoomCompleted by its name string on this object, so that method name must stay.
    /// </summary>
    public void MoveIntoRoom(Room room, Action<Room> callback)
    {
        _onMoveIntoRoomCallback = callback;
        if (room == null)
        {
            return;
        }
        _currentRoom = room;
        MinimapRoomItem minimapRoomItem = _allRoomItem[_currentRoom.RoomX, _currentRoom.RoomY];
        Vector3 position = minimapRoomItem.transform.position;
        Hashtable args = new Hashtable
        {
            { "position", position },
            { "time", 0.3f },
            { "easetype", "linear" },
            { "oncompletetarget", base.gameObject },
            { "oncomplete", "OnMoveIntoRoomCompleted" }
        };
        iTween.MoveTo(_tagCurrentPosition, args);
    }

    /// <summary>
    /// The marker snaps and _currentRoom changes only when there is no current room or the floor
    /// differs; on the same floor only the cell content is refreshed and the marker is left to
    /// MoveIntoRoom.
    /// </summary>
    public void UpdateRoom(Room room)
    {
        MinimapRoomItem minimapRoomItem = _allRoomItem[room.RoomX, room.RoomY];
        if (_currentRoom == null || _currentRoom.Floor != room.Floor)
        {
            _tagCurrentPosition.transform.position = minimapRoomItem.transform.position;
            _currentRoom = room;
        }
        minimapRoomItem.SetRoom(room);
    }

    /// <summary>
    /// Moves the marker without changing _currentRoom.
    /// </summary>
    public void SetTagPosition(Room room)
    {
        MinimapRoomItem minimapRoomItem = _allRoomItem[room.RoomX, room.RoomY];
        _tagCurrentPosition.transform.position = minimapRoomItem.transform.position;
    }

    protected void OnMoveIntoRoomCompleted()
    {
        NotifyMoveIntoRoom(_currentRoom);
    }

    protected void NotifyMoveIntoRoom(Room room)
    {
        if (_onMoveIntoRoomCallback != null)
        {
            _onMoveIntoRoomCallback(room);
        }
    }

    public void UpdateCurrentFloor()
    {
        _templateRoomItem.gameObject.SetActive(false);
        if (_allRoomItem == null)
        {
            CreateAllRoomItem();
        }
        long floor = DragonKnightSystem.Instance.RoomManager.CurrentFloor;
        // i is the x index and j the y index, each from 0 to 3.
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                Room roomByPosition = DragonKnightSystem.Instance.RoomManager.GetRoomByPosition(floor, i, j);
                _allRoomItem[i, j].SetRoom(roomByPosition);
            }
        }
    }

    /// <summary>
    /// Cells are created row by row, from y = 3 down to 0 with x rising in each row, and the grid
    /// is then told to reposition its children.
    /// </summary>
    protected void CreateAllRoomItem()
    {
        _allRoomItem = new MinimapRoomItem[4, 4];
        for (int y = 3; y >= 0; y--)
        {
            for (int i = 0; i < 4; i++)
            {
                _allRoomItem[i, y] = CreateRoomItem(i, y);
            }
        }
        _roomItemContainer.repositionNow = true;
        _roomItemContainer.Reposition();
    }

    /// <summary>
    /// Scale is reset to one after parenting, and the clone is named from its coordinates, for
    /// example Room2_1 for x = 2 and y = 1.
    /// </summary>
    protected MinimapRoomItem CreateRoomItem(int x, int y)
    {
        GameObject roomObject = UnityEngine.Object.Instantiate(_templateRoomItem.gameObject);
        roomObject.transform.SetParent(_roomItemContainer.transform);
        roomObject.transform.localScale = Vector3.one;
        roomObject.SetActive(true);
        roomObject.name = $"Room{x}_{y}";
        return roomObject.GetComponent<MinimapRoomItem>();
    }
}
