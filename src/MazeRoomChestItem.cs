/*
 * Shows a room's first chest and opens it on tap. SetChestInfo builds the prefab from the chest
 * config under a left or center anchor, with its Animator off so the chest waits closed. A tap
 * turns the Animator on and plays a sound. After _chestOpenAnimationTime, the chest is rebuilt
 * from the room and the popup opens for the room's first chest.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UI;
using System.Collections;

public class MazeRoomChestItem : MonoBehaviour, IRoomEventProcessor
{
    [SerializeField]
    protected Transform _chestPositionLeft;
    [SerializeField]
    protected Transform _chestPositionCenter;

    protected GameObject _gameObjectChest;
    protected Room _currentRoom;
    /// <summary>
    /// Blocks taps from the start of opening until the delayed completion runs.
    /// </summary>
    private bool _animationPlaying = false;
    [SerializeField]
    protected float _chestOpenAnimationTime = 0.6f;

    public void SetEnabled(bool enabled)
    {
        gameObject.SetActive(enabled);
    }

    /// <summary>
    /// Destroys the current chest first, so an empty chest list leaves both anchors empty.
    /// </summary>
    protected void SetChestInfo(Room room)
    {
        _animationPlaying = false;
        _currentRoom = room;
        if (_gameObjectChest)
        {
            GameObject.Destroy(_gameObjectChest);
            _gameObjectChest = null;
        }
        if (_currentRoom.AllChest.Count <= 0)
        {
            return;
        }

        RoomChest chestData = _currentRoom.AllChest[0];

        DungeonChestStaticInfo chestTemplate = ConfigManager.inst.DB_DungeonChest.GetData(chestData.chestId);
        if (chestTemplate != null)
        {
            UnityEngine.Object chestPrefab = AssetManager.Instance.Load(chestTemplate.ImageFullPath);
            if (chestPrefab)
            {
                // Exit rooms place the chest at the left anchor and all other rooms at the center.
                Transform parentTransform = _currentRoom.IsExit ? _chestPositionLeft : _chestPositionCenter;
                _gameObjectChest = GameObject.Instantiate(chestPrefab) as GameObject;
                _gameObjectChest.transform.SetParent(parentTransform);
                _gameObjectChest.transform.localScale = Vector3.one;
                _gameObjectChest.transform.localPosition = Vector3.zero;
                UIButton button = _gameObjectChest.GetComponent<UIButton>();
                if (button)
                {
                    button.onClick.Add(new EventDelegate(OnClicked));
                }
                Animator animator = _gameObjectChest.GetComponent<Animator>();
                if (animator)
                {
                    // Kept off so the opening clip waits until PlayOpenAnimation enables it.
                    animator.enabled = false;
                }
                AssetManager.Instance.UnLoadAsset(chestTemplate.ImageFullPath);
            }
            else
            {
                D.error("can not find chest prefab : " + chestTemplate.ImageFullPath);
            }
        }
        else
        {
            D.error("can not find chest config : " + chestData.chestId);
        }
    }

    public void OnClicked()
    {
        if (_animationPlaying)
        {
            return;
        }

        if (_currentRoom.AllChest.Count > 0)
        {
            PlayOpenAnimation();
        }
    }

    /// <summary>
    /// Needs the chest created by SetChestInfo; the flag is set before the delay begins.
    /// </summary>
    protected void PlayOpenAnimation()
    {
        _animationPlaying = true;
        Animator animator = _gameObjectChest.GetComponent<Animator>();
        if (animator)
        {
            animator.enabled = true;
        }
        StartCoroutine(DelayCallCoroutine(_chestOpenAnimationTime, OnPlayOpenAnimationCompleted));
        AudioManager.Instance.PlaySound("sfx_dragon_knight_open_chest");
    }

    protected IEnumerator DelayCallCoroutine(float delayTime, Action callback)
    {
        yield return new WaitForSeconds(delayTime);
        if (callback != null)
        {
            callback();
        }
    }

    protected void OnPlayOpenAnimationCompleted()
    {
        _animationPlaying = false;
        // Replaces the opened chest with a fresh closed one from the same room data before the
        // popup shows.
        SetChestInfo(_currentRoom);
        // Reads AllChest[0] again, so the list must still hold a chest at this point.
        UI.UIManager.inst.OpenPopup("DragonKnight/DungeonOpenChestPopup", new DungeonOpenChestPopup.Parameter { roomChest = _currentRoom.AllChest[0] });
    }

    public bool IsSkipAble()
    {
        return true;
    }

    public void ProcessRoomEvent(Room room)
    {
        _currentRoom = room;
        if ( room.AllChest.Count > 0)
        {
            SetEnabled(true);
            SetChestInfo(room);
        }
        else
        {
            D.error("there is no buff in this room");
        }
    }
}
