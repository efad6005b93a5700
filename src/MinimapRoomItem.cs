/*
 * Draws one cell of the dungeon minimap and lets VIP players teleport to it. SetRoom shows the
 * cell, its paths, the exit marker and one content icon only for searched rooms. It hides
 * everything for unsearched or null rooms. A click asks the room HUD to move to the room when the
 * VIP privilege is held and the room is searched and not the current one.
 */
using UnityEngine;
using Client;
using UI;

public class MinimapRoomItem : MonoBehaviour
{
    private const string SPRITE_NAME_MONSTER = "icon_dungeons_mini_map_monster";
    private const string SPRITE_NAME_BOSS = "icon_dungeons_mini_map_boss";
    private const string SPRITE_NAME_CHEST = "icon_dungeons_mini_map_chest";
    private const string SPRITE_NAME_BUFF = "icon_dungeons_mini_map_buff";

    [SerializeField]
    protected GameObject _tagRoom;
    [SerializeField]
    protected GameObject _tagLeftWay;
    [SerializeField]
    protected GameObject _tagRightWay;
    [SerializeField]
    protected GameObject _tagForwardWay;
    [SerializeField]
    protected GameObject _tagBackwardWay;
    [SerializeField]
    protected UISprite _tagRoomContent;
    [SerializeField]
    protected GameObject _tagExit;

    protected Room _room;

    public void SetRoom(Room room)
    {
        _room = room;
        if (_room != null && _room.IsSearched)
        {
            // Each path marker shows only where a neighbour room exists.
            SetWayVisible(_room.LeftRoom != null, _room.RightRoom != null,
                _room.ForwardRoom != null, _room.BackwardRoom != null);
            _tagRoom.SetActive(true);
            _tagExit.SetActive(room.IsExit);
            _tagRoomContent.gameObject.SetActive(true);

            // Only one icon shows, picked in the order boss, monsters, chest, buff; a room with
            // none of these hides the icon.
            if (_room.ContainsBoss())
            {
                _tagRoomContent.spriteName = SPRITE_NAME_BOSS;
            }
            else if (_room.ContainsMonsters())
            {
                _tagRoomContent.spriteName = SPRITE_NAME_MONSTER;
            }
            else if (_room.ContainsChest())
            {
                _tagRoomContent.spriteName = SPRITE_NAME_CHEST;
            }
            else if (_room.ContainsBuff())
            {
                _tagRoomContent.spriteName = SPRITE_NAME_BUFF;
            }
            else
            {
                _tagRoomContent.gameObject.SetActive(false);
            }
        }
        else
        {
            SetWayVisible(false, false, false, false);
            _tagRoom.SetActive(false);
            _tagRoomContent.gameObject.SetActive(false);
            _tagExit.SetActive(false);
        }
    }

    protected void SetWayVisible(bool left, bool right, bool forward, bool backward)
    {
        _tagLeftWay.SetActive(left);
        _tagRightWay.SetActive(right);
        _tagForwardWay.SetActive(forward);
        _tagBackwardWay.SetActive(backward);
    }

    public void OnClicked()
    {
        // Teleport needs both an active VIP status and the dk_dungeon_teleport privilege in the
        // VIP level; otherwise the click is ignored.
        VIP_Level_Info info = PlayerData.inst.hostPlayer.VIPLevelInfo;
        if (!PlayerData.inst.hostPlayer.VIPActive
            || !info.ContainsPrivilege("dk_dungeon_teleport")) return;

        // Uses _room from the last SetRoom call, so SetRoom must run before any click.
        if (_room.IsSearched)
        {
            if (_room == DragonKnightSystem.Instance.RoomManager.CurrentRoom)
            {
                //do noting
            }
            else
            {
                // moveTo
                DragonKnightSystem.Instance.Controller.RoomHud.RequestMoveToCertainRoom(_room);
            }
        }
        else
        {
            //not available room, do nothing
        }
    }
}
