/*
 * Drives the maze exploration HUD. It shows the direction and descend buttons, the minimap, the
 * room animation and the room event panels, and reacts to events raised by
 * DragonKnightSystem.Instance.RoomManager. Show subscribes the handlers and registers the buff,
 * chest and raid chest items as room event processors, and Hide unsubscribes them, so the two
 * calls are meant to be paired. A move click checks the spirit cost, sets _Moving, hides the
 * panels and buttons, plays the room animation and moves the minimap tag. The minimap's completion
 * callback then tells the room manager to move and clears _Moving, while the timer label is
 * refreshed once a second from the force-quit job.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class DragonKnightMazeHud : MonoBehaviour
{
    [SerializeField]
    protected UIButton _ButtonLeft;

    [SerializeField]
    protected UIButton _ButtonRight;

    [SerializeField]
    protected UIButton _ButtonForward;

    [SerializeField]
    protected UIButton _ButtonBackward;

    [SerializeField]
    protected UIButton _ButtonDown;

    [SerializeField]
    protected MazeMinimapItem _MipmapItem;

    [SerializeField]
    protected MazeRoomAnimation _RoomAnimation;

    [SerializeField]
    protected MazeRoomBuffItem _RoomBuffItem;

    [SerializeField]
    protected MazeRoomChestItem _RoomChestItem;

    [SerializeField]
    protected MazeRoomRaidChestItem _RoomRaidChestItem;

    [SerializeField]
    protected BuffTipItem _BuffTipItem;

    [SerializeField]
    protected UILabel _labelFloor;

    [SerializeField]
    protected UILabel _labelLeftTime;

    [SerializeField]
    protected GameObject _rootFloor;

    [SerializeField]
    protected GameObject _rootTime;

    public Camera RoomCamera;

    /// <summary>
    /// Compared with the searched room's floor in OnRoomSearched to decide whether the floor label
    /// and the minimap grid are rebuilt.
    /// </summary>
    private Room _previousRoom;

    /// <summary>
    /// Guard against overlapping moves: set when a move starts and cleared in the minimap
    /// completion callback; while it is true, the direction clicks and RequestMoveToCertainRoom
    /// return at once.
    /// </summary>
    protected bool _Moving;

    /// <summary>
    /// Read from the room animation each time, so it reflects whichever room view is current.
    /// </summary>
    public Transform RoomGroundTransform
    {
        get
        {
            return _RoomAnimation.GetRoomGroundTransform();
        }
    }

    public void ShakeRoom()
    {
        // The bool cast is Unity's object test, so a missing or destroyed animation component
        // skips the shake instead of throwing.
        if ((bool)_RoomAnimation)
        {
            _RoomAnimation.ShakeRoom();
        }
    }

    public void SamllShakeRoom()
    {
        if ((bool)_RoomAnimation)
        {
            _RoomAnimation.SmallShakeRoom();
        }
    }

    /// <summary>
    /// Subscribes to the once-per-second tick only when the oscillator exists; OnDisable removes
    /// the same handler so a disabled HUD stops updating the timer.
    /// </summary>
    private void OnEnable()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent += OnSecondTick;
        }
    }

    private void OnDisable()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondTick;
        }
    }

    /// <summary>
    /// Shows the time left on the dungeon's force-quit job, clamped at zero so an overdue job shows
    /// 0 rather than a negative time; with no dungeon data or no job the label keeps its last text.
    /// </summary>
    protected void OnSecondTick(int delta)
    {
        DragonKnightDungeonData dragonKnightDungeonData = DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData();
        if (dragonKnightDungeonData != null)
        {
            JobHandle job = JobManager.Instance.GetJob(dragonKnightDungeonData.ForceQuitJobId);
            if (job != null)
            {
                _labelLeftTime.text = Utils.FormatTime1(Mathf.Max(0, (int)job.LeftTime()));
            }
        }
    }

    /// <summary>
    /// Because events are added with +=, calling Show twice without a Hide in between subscribes
    /// every handler twice and each event then runs it twice.
    /// </summary>
    public void Show()
    {
        base.gameObject.SetActive(true);
        _labelLeftTime.text = string.Empty;
        _MipmapItem.SetEnabled(true);
        _RoomBuffItem.SetEnabled(false);
        _RoomChestItem.SetEnabled(false);
        _RoomRaidChestItem.SetEnabled(false);
        DragonKnightSystem.Instance.RoomManager.OnMoveToNextFloorEnabled += OnMoveToNextFloorEnabled;
        DragonKnightSystem.Instance.RoomManager.OnMoveToOtherRoomEnabled += OnMoveToOtherRoomEnabled;
        DragonKnightSystem.Instance.RoomManager.OnRoomSearched += OnRoomSearched;
        DragonKnightSystem.Instance.RoomManager.OnBacktoPreviousRoom += OnBacktoPreviousRoom;
        DragonKnightSystem.Instance.RoomManager.OnMinimapEnabled += OnMinimapEnabled;
        DragonKnightSystem.Instance.RoomManager.OnFloorEnabled += OnFloorEnabled;
        DragonKnightSystem.Instance.RoomManager.OnTimeEnabled += OnTimeEnabled;
        DragonKnightSystem.Instance.RoomManager.OnRoomEventComplete += OnRoomEventComplete;
        // Routes each room event type to the component that handles it; empty events get a fresh
        // RoomProcessorEmpty on every Show.
        DragonKnightSystem.Instance.RoomManager.SetRoomEventProcessor(RoomEventType.EmptyEvent, new RoomProcessorEmpty());
        DragonKnightSystem.Instance.RoomManager.SetRoomEventProcessor(RoomEventType.BuffEvent, _RoomBuffItem);
        DragonKnightSystem.Instance.RoomManager.SetRoomEventProcessor(RoomEventType.OpenChestEvent, _RoomChestItem);
        DragonKnightSystem.Instance.RoomManager.SetRoomEventProcessor(RoomEventType.RaidChestEvent, _RoomRaidChestItem);
        // Starts with every move button hidden; the room manager's enable events later show the
        // allowed ones.
        UpdateUI();
    }

    /// <summary>
    /// Reverses Show's subscriptions and clears the empty, buff and chest processors so the room
    /// manager stops calling into the hidden HUD.
    /// </summary>
    public void Hide()
    {
        base.gameObject.SetActive(false);
        DragonKnightSystem.Instance.RoomManager.OnMoveToNextFloorEnabled -= OnMoveToNextFloorEnabled;
        DragonKnightSystem.Instance.RoomManager.OnMoveToOtherRoomEnabled -= OnMoveToOtherRoomEnabled;
        DragonKnightSystem.Instance.RoomManager.OnRoomSearched -= OnRoomSearched;
        DragonKnightSystem.Instance.RoomManager.OnBacktoPreviousRoom -= OnBacktoPreviousRoom;
        DragonKnightSystem.Instance.RoomManager.OnMinimapEnabled -= OnMinimapEnabled;
        DragonKnightSystem.Instance.RoomManager.OnFloorEnabled -= OnFloorEnabled;
        DragonKnightSystem.Instance.RoomManager.OnTimeEnabled -= OnTimeEnabled;
        DragonKnightSystem.Instance.RoomManager.OnRoomEventComplete -= OnRoomEventComplete;
        DragonKnightSystem.Instance.RoomManager.SetRoomEventProcessor(RoomEventType.EmptyEvent, null);
        DragonKnightSystem.Instance.RoomManager.SetRoomEventProcessor(RoomEventType.BuffEvent, null);
        DragonKnightSystem.Instance.RoomManager.SetRoomEventProcessor(RoomEventType.OpenChestEvent, null);
    }

    protected void UpdateUI()
    {
        SetAllMoveOperationEnabled(false);
    }

    /// <summary>
    /// Applies one flag to the descend button and to all four direction buttons.
    /// </summary>
    protected void SetAllMoveOperationEnabled(bool enabled)
    {
        OnMoveToNextFloorEnabled(enabled);
        OnMoveToOtherRoomEnabled(enabled, enabled, enabled, enabled);
    }

    protected void OnMinimapEnabled(bool enabled)
    {
        _MipmapItem.SetEnabled(enabled);
    }

    protected void OnFloorEnabled(bool enabled)
    {
        _rootFloor.SetActive(enabled);
    }

    protected void OnTimeEnabled(bool enabled)
    {
        _rootTime.SetActive(enabled);
    }

    protected void OnMoveToNextFloorEnabled(bool enabled)
    {
        _ButtonDown.gameObject.SetActive(enabled);
    }

    protected void OnMoveToOtherRoomEnabled(bool left, bool right, bool forward, bool backward)
    {
        _ButtonLeft.gameObject.SetActive(left);
        _ButtonRight.gameObject.SetActive(right);
        _ButtonForward.gameObject.SetActive(forward);
        _ButtonBackward.gameObject.SetActive(backward);
    }

    /// <summary>
    /// When a room event finishes, the chest panels close while the buff panel is left as it is.
    /// </summary>
    protected void OnRoomEventComplete(Room room)
    {
        _RoomChestItem.SetEnabled(false);
        _RoomRaidChestItem.SetEnabled(false);
    }

    /// <summary>
    /// Hides the three event panels without touching the move buttons or the minimap.
    /// </summary>
    public void HideAll()
    {
        _RoomChestItem.SetEnabled(false);
        _RoomRaidChestItem.SetEnabled(false);
        _RoomBuffItem.SetEnabled(false);
    }

    /// <summary>
    /// The floor counts as changed when there is no previous room or the floors differ; only then
    /// is the floor label relocalized and the minimap grid reloaded. The room's own minimap cell
    /// and animation data are updated on every search, and the source room view is hidden.
    /// </summary>
    protected void OnRoomSearched(Room room)
    {
        bool floorChanged = false;
        if (_previousRoom == null || _previousRoom.Floor != room.Floor)
        {
            floorChanged = true;
        }
        DragonKnightDungeonData currentDragonKnightDungeonData = DragonKnightSystem.Instance.RoomManager.CurrentDragonKnightDungeonData;
        DungeonMainStaticInfo info = ConfigManager.inst.DB_DungeonMain.Get(currentDragonKnightDungeonData.LevelId);
        if (floorChanged)
        {
            // The floor number fills parameter "0" of the localized text; for floor 3 the
            // dictionary is {"0": "3"}.
            var dic = new Dictionary<string, string>(){{"0", room.Floor.ToString()}};
            _labelFloor.text = I2.Loc.ScriptLocalization.GetWithPara ("dragon_knight_dungeon_floor_num", dic, true);
            _MipmapItem.UpdateCurrentFloor();
        }
        _MipmapItem.UpdateRoom(room);
        _RoomAnimation.SetCurrentRoomData(room);
        _RoomAnimation.SetSourceRoomEnabled(false);
    }

    /// <summary>
    /// Runs every frame so the left and right buttons follow the door positions of the target room
    /// while it moves during animations.
    /// </summary>
    private void Update()
    {
        AjustButtonPosition();
    }

    /// <summary>
    /// Only the left and right buttons are repositioned; the forward, backward and down buttons
    /// keep their layout. With no target room item, the buttons stay where they were last placed.
    /// </summary>
    protected void AjustButtonPosition()
    {
        MazeRoomItem targetRoomItem = _RoomAnimation.GetTargetRoomItem();
        if ((bool)targetRoomItem)
        {
            _ButtonLeft.transform.position = targetRoomItem.LeftDoorPosition;
            _ButtonRight.transform.position = targetRoomItem.RightDoorPosition;
        }
    }

    /// <summary>
    /// Runs as a coroutine so the work starts one frame later.
    /// </summary>
    protected void OnBacktoPreviousRoom(Room fromRoom, Room toRoom)
    {
        StartCoroutine(BackToPreviousRoomCoroutine(fromRoom, toRoom));
    }

    /// <summary>
    /// After one frame, the minimap tag moves into toRoom and, when its tween ends, the room
    /// manager searches toRoom by floor and coordinates; the scroll animation plays at the same
    /// time.
    /// </summary>
    protected IEnumerator BackToPreviousRoomCoroutine(Room fromRoom, Room toRoom)
    {
        yield return null;
        _MipmapItem.MoveIntoRoom(toRoom, delegate(Room room)
        {
            DragonKnightSystem.Instance.RoomManager.SearchRoom(toRoom.Floor, toRoom.RoomX, toRoom.RoomY);
        });
        _RoomAnimation.PlayAnimation(fromRoom, toRoom, null, MazeRoomAnimation.AnimationMode.Scroll);
    }

    /// <summary>
    /// Entering a null or already searched room is free and returns true. Otherwise the configured
    /// "dungeon_stamina_cost" is taken from the player's spirit; if the config entry is missing or
    /// CostSpirit fails, a toast and the no-spirit effect are shown and false is returned.
    /// </summary>
    protected bool CheckAndDeleteSpirit(Room room)
    {
        if (room == null || room.IsSearched)
        {
            return true;
        }
        GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("dungeon_stamina_cost");
        if (data != null)
        {
            int valueInt = data.ValueInt;
            if (DBManager.inst.DB_DragonKnight.CostSpirit(PlayerData.inst.uid, valueInt))
            {
                return true;
            }
        }
        UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.Get("toast_dragon_knight_stamina_not_enough", true));
        DragonKnightSystem.Instance.Controller.BattleHud.PlayerNoSpiritVFX();
        return false;
    }

    /// <summary>
    /// Left changes the x coordinate by -1 in both GetNextRoom and MoveToNextRoom; the other three
    /// buttons follow the same steps with their own deltas, and the first GetNextRoom argument is 0
    /// in every call.
    /// </summary>
    public void OnButtonLeftClicked()
    {
        if (_Moving)
        {
            return;
        }
        Room nextRoom = DragonKnightSystem.Instance.RoomManager.GetNextRoom(0, -1, 0);
        if (!CheckAndDeleteSpirit(nextRoom))
        {
            return;
        }
        // _Moving is set only after the spirit check passes, so a failed check leaves the HUD
        // ready for another click.
        _Moving = true;
        _RoomBuffItem.SetEnabled(false);
        _RoomChestItem.SetEnabled(false);
        _RoomRaidChestItem.SetEnabled(false);
        SetAllMoveOperationEnabled(false);
        // The animation and the minimap tween start together; only the minimap's completion
        // performs the room manager move and unlocks input.
        _RoomAnimation.PlayAnimation(DragonKnightSystem.Instance.RoomManager.CurrentRoom, nextRoom);
        _MipmapItem.MoveIntoRoom(DragonKnightSystem.Instance.RoomManager.GetNextRoom(0, -1, 0), delegate
        {
            DragonKnightSystem.Instance.RoomManager.MoveToNextRoom(-1, 0);
            _Moving = false;
        });
    }

    /// <summary>
    /// Right changes x by +1.
    /// </summary>
    public void OnButtonRightClicked()
    {
        if (_Moving)
        {
            return;
        }
        Room nextRoom = DragonKnightSystem.Instance.RoomManager.GetNextRoom(0, 1, 0);
        if (!CheckAndDeleteSpirit(nextRoom))
        {
            return;
        }
        _Moving = true;
        _RoomBuffItem.SetEnabled(false);
        _RoomChestItem.SetEnabled(false);
        _RoomRaidChestItem.SetEnabled(false);
        SetAllMoveOperationEnabled(false);
        _RoomAnimation.PlayAnimation(DragonKnightSystem.Instance.RoomManager.CurrentRoom, nextRoom);
        _MipmapItem.MoveIntoRoom(DragonKnightSystem.Instance.RoomManager.GetNextRoom(0, 1, 0), delegate
        {
            DragonKnightSystem.Instance.RoomManager.MoveToNextRoom(1, 0);
            _Moving = false;
        });
    }

    /// <summary>
    /// Forward changes the second coordinate by +1.
    /// </summary>
    public void OnButtonForwardClicked()
    {
        if (_Moving)
        {
            return;
        }
        Room nextRoom = DragonKnightSystem.Instance.RoomManager.GetNextRoom(0, 0, 1);
        if (!CheckAndDeleteSpirit(nextRoom))
        {
            return;
        }
        _Moving = true;
        _RoomBuffItem.SetEnabled(false);
        _RoomChestItem.SetEnabled(false);
        _RoomRaidChestItem.SetEnabled(false);
        SetAllMoveOperationEnabled(false);
        _RoomAnimation.PlayAnimation(DragonKnightSystem.Instance.RoomManager.CurrentRoom, nextRoom);
        _MipmapItem.MoveIntoRoom(DragonKnightSystem.Instance.RoomManager.GetNextRoom(0, 0, 1), delegate
        {
            DragonKnightSystem.Instance.RoomManager.MoveToNextRoom(0, 1);
            _Moving = false;
        });
    }

    /// <summary>
    /// Backward changes the second coordinate by -1.
    /// </summary>
    public void OnButtonBackwardClicked()
    {
        if (_Moving)
        {
            return;
        }
        Room nextRoom = DragonKnightSystem.Instance.RoomManager.GetNextRoom(0, 0, -1);
        if (!CheckAndDeleteSpirit(nextRoom))
        {
            return;
        }
        _Moving = true;
        _RoomBuffItem.SetEnabled(false);
        _RoomChestItem.SetEnabled(false);
        _RoomRaidChestItem.SetEnabled(false);
        SetAllMoveOperationEnabled(false);
        _RoomAnimation.PlayAnimation(DragonKnightSystem.Instance.RoomManager.CurrentRoom, nextRoom);
        _MipmapItem.MoveIntoRoom(DragonKnightSystem.Instance.RoomManager.GetNextRoom(0, 0, -1), delegate
        {
            DragonKnightSystem.Instance.RoomManager.MoveToNextRoom(0, -1);
            _Moving = false;
        });
    }

    /// <summary>
    /// Jumps straight to a chosen room. It returns when a move is running or when the room has the
    /// same X and Y as the current room, without comparing floors. _Moving is set before the server
    /// sync, so further requests are ignored until the fast move ends.
    /// </summary>
    public void RequestMoveToCertainRoom(Room room)
    {
        if (_Moving)
        {
            return;
        }
        Room currentRoom = DragonKnightSystem.Instance.RoomManager.CurrentRoom;
        if (currentRoom.RoomX == room.RoomX && currentRoom.RoomY == room.RoomY)
        {
            return;
        }
        _Moving = true;
        // Runs only when SyncSearchPathToServer invokes it; it uses the FadeOutIn animation and
        // the minimap FastMoveTo, then searches the room and unlocks input.
        Action onComplete = delegate
        {
            _RoomBuffItem.SetEnabled(false);
            _RoomChestItem.SetEnabled(false);
            _RoomRaidChestItem.SetEnabled(false);
            SetAllMoveOperationEnabled(false);
            _RoomAnimation.PlayAnimation(DragonKnightSystem.Instance.RoomManager.CurrentRoom, room, null, MazeRoomAnimation.AnimationMode.FadeOutIn);
            _MipmapItem.FastMoveTo(room, delegate
            {
                DragonKnightSystem.Instance.RoomManager.SearchRoom(room, true);
                _Moving = false;
            });
        };
        DragonKnightSystem.Instance.RoomManager.SyncSearchPathToServer(onComplete, room);
    }

    public void SetTagPosition(Room room)
    {
        _MipmapItem.SetTagPosition(room);
    }

    /// <summary>
    /// Only opens the confirmation popup; the floor request is made in OnConfirmEnterNextFloor if
    /// the player confirms.
    /// </summary>
    public void OnButtonDownClicked()
    {
        EnterNextFloorConfirmPopup.Parameter param = new EnterNextFloorConfirmPopup.Parameter();
        param.ConfirmCallback = OnConfirmEnterNextFloor;
        UIManager.inst.OpenPopup("DragonKnight/EnterNextFloorConfirmPopup", param);
    }

    /// <summary>
    /// Hides the panels and all move buttons before requesting the next floor, so nothing can be
    /// clicked during the transition.
    /// </summary>
    protected void OnConfirmEnterNextFloor()
    {
        _RoomBuffItem.SetEnabled(false);
        _RoomChestItem.SetEnabled(false);
        _RoomRaidChestItem.SetEnabled(false);
        SetAllMoveOperationEnabled(false);
        DragonKnightSystem.Instance.RoomManager.RequestMoveToNextFloor();
    }

    public void PlayBuffTip(string buffIcon, string buffName)
    {
        _BuffTipItem.Play(buffIcon, buffName);
    }

    /// <summary>
    /// Passes straight through to the animation with its default mode.
    /// </summary>
    public void PlayRoomAnimation(Room from, Room target, Action callback)
    {
        _RoomAnimation.PlayAnimation(from, target, callback);
    }
}
