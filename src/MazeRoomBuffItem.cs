/*
 * Shows the NPC for a room's first buff and lets the player claim it. ProcessRoomEvent stores the
 * room, resets the widget, builds the NPC from the buff config and shows the opening dialog.
 * Tapping the NPC sends the claim request. On success the buff tip and closing dialog play, the
 * buff is removed from the room's list, and the room manager is told the event is done.
 */
using UnityEngine;
using System;
using Client;
using I2.Loc;

public class MazeRoomBuffItem : MonoBehaviour, IRoomEventProcessor
{
    [SerializeField]
    protected GameObject _rootTalk;
    [SerializeField]
    protected UILabel _labelTalk;
    [SerializeField]
    protected UILabel _labelEffectTip;

    protected GameObject _gameObjectNpc;
    protected DungeonBuffStaticInfo _dungeonBuffInfo;
    protected Room _currentRoom;
    /// <summary>
    /// True while a claim request is pending or after one succeeded; cleared by SetEnabled and by a
    /// failed response.
    /// </summary>
    protected bool _buffAdded;

    public static int test_number = 0;

    public void SetEnabled(bool enabled)
    {
        gameObject.SetActive(enabled);
        _rootTalk.gameObject.SetActive(false);
        _buffAdded = false;
    }

    /// <summary>
    /// Replaces any earlier NPC with an instance of the prefab the buff config names and wires its
    /// button to the claim handler. A missing config or prefab only logs an error and leaves no
    /// NPC.
    /// </summary>
    public void SetBuffInfo(long buffId)
    {
        _dungeonBuffInfo = ConfigManager.inst.DB_DungeonBuff.GetData(buffId);
        if (_gameObjectNpc)
        {
            GameObject.DestroyObject(_gameObjectNpc);
            _gameObjectNpc = null;
        }

        if (_dungeonBuffInfo != null)
        {
            string assetPath = _dungeonBuffInfo.ImageFullPath;
            UnityEngine.Object npcPerfab = AssetManager.Instance.Load(assetPath);

            if (npcPerfab)
            {
                _gameObjectNpc = UnityEngine.Object.Instantiate(npcPerfab) as GameObject;
                _gameObjectNpc.transform.SetParent(this.transform);
                _gameObjectNpc.transform.localScale = Vector3.one;
                _gameObjectNpc.transform.localPosition = Vector3.zero;
                UIButton button = _gameObjectNpc.GetComponent<UIButton>();
                if (button)
                {
                    button.onClick.Add(new EventDelegate(OnTalkBubbleClicked));
                }
                AssetManager.Instance.UnLoadAsset(assetPath);
            }
            else
            {
                D.error(string.Format("can not find npc prefab: {0}", assetPath));
            }
        }
        else
        {
            D.error(string.Format("can not find buff template data , id = {0}", buffId));
        }
    }

    public void OnTalkBubbleClicked()
    {
        // Blocks repeat requests once one is sent; a failed response allows another tap.
        if (!_buffAdded)
        {
            _buffAdded = true;
            RequestManager.inst.SendRequest("DragonKnight:getDungeonBuff", null, (bool result, object data) => {
                if (result)
                {
                    _buffAdded = true;
                    // Looks up the property named by the buff's Benefit so its icon and name can
                    // show in the room HUD.
                    var property = ConfigManager.inst.DB_Properties[_dungeonBuffInfo.Benefit];
                    if (property != null)
                    {
                        DragonKnightSystem.Instance.Controller.RoomHud.PlayBuffTip(property.ImagePath, property.Name);
                    }
                    PlayCompleteTalkAnimation();
                }
                else
                {
                    _buffAdded = false;
                }
            });
        }
    }

    /// <summary>
    /// Shows Dialog1 in the talk bubble, or hides the bubble when that key is empty.
    /// </summary>
    protected void PlayStartTalkAnimation()
    {
        if (!String.IsNullOrEmpty(_dungeonBuffInfo.Dialog1))
        {
            string msg = ScriptLocalization.Get(_dungeonBuffInfo.Dialog1, true);
            _labelTalk.text = msg;
            _rootTalk.SetActive(true);
        }
        else
        {
            _rootTalk.SetActive(false);
        }
    }

    protected void OnStartTalkAnimationCompleted()
    {
    }

    /// <summary>
    /// Handles Dialog2 the same way, then finishes the event at once with no wait.
    /// </summary>
    protected void PlayCompleteTalkAnimation()
    {
        if (!String.IsNullOrEmpty(_dungeonBuffInfo.Dialog2))
        {
            string msg = ScriptLocalization.Get(_dungeonBuffInfo.Dialog2, true);
            _labelTalk.text = msg;
            _rootTalk.SetActive(true);
        }
        else
        {
            _rootTalk.SetActive(false);
        }

        OnCompleteTalkAnimationCompleted();
    }

    protected void OnCompleteTalkAnimationCompleted()
    {
        // Removes the claimed buff, which ProcessRoomEvent took from index 0, so the room no
        // longer offers it.
        _currentRoom.AllBuff.RemoveAt(0);
        DragonKnightSystem.Instance.RoomManager.CurrentRoomEventCompelted();
    }

    public bool IsSkipAble()
    {
        return true;
    }

    public void ProcessRoomEvent(Room room)
    {
        _currentRoom = room;
        if (room.AllBuff.Count > 0)
        {
            SetEnabled(true);
            SetBuffInfo(room.AllBuff[0]);
            PlayStartTalkAnimation();
        }
        else
        {
            D.error("there is no buff in this room");
        }
    }
}
