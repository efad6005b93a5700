/*
 * Shows the fixed raid chest prefab in a room and opens the raid popup when its opening clip ends.
 * ProcessRoomEvent stores the room and recreates the chest under the left anchor for exit rooms or
 * the center anchor otherwise. A tap turns on the chest's Animator. Completion comes from the
 * AnimationEventReceiver on the prefab. A fresh closed chest then replaces the opened one, and the
 * popup gets the room's first raid chest with its floor and coordinates.
 */
using UnityEngine;
using UI;

public class MazeRoomRaidChestItem : MonoBehaviour, IRoomEventProcessor
{
    public const string RAID_CHEST = "Prefabs/Chest/RaidChest";

    [SerializeField]
    private Transform _chestPositionLeft;
    [SerializeField]
    private Transform _chestPositionCenter;

    private GameObject _chestInstance;
    private Room _currentRoom;
    
    public bool IsSkipAble()
    {
        return true;
    }

    public void ProcessRoomEvent(Room room)
    {
        _currentRoom = room;
        SetEnabled(true);
        Clear();
        CreateChest();
    }

    public void SetEnabled(bool enabled)
    {
        gameObject.SetActive(enabled);
    }

    private void Clear()
    {
        if (_chestInstance)
        {
            GameObject.Destroy(_chestInstance);
            _chestInstance = null;
        }
    }

    private void CreateChest()
    {
        Object chestPrefab = AssetManager.Instance.Load(RAID_CHEST);
        if (chestPrefab)
        {
            Transform parentTransform = _currentRoom.IsExit ? _chestPositionLeft : _chestPositionCenter;
            _chestInstance = GameObject.Instantiate(chestPrefab) as GameObject;
            _chestInstance.transform.SetParent(parentTransform);
            _chestInstance.transform.localScale = Vector3.one;
            _chestInstance.transform.localPosition = Vector3.zero;
            UIButton button = _chestInstance.GetComponent<UIButton>();

            if (button)
            {
                button.onClick.Add(new EventDelegate(OnClicked));
            }
            // Kept off so the chest shows closed until a tap.
            Animator animator = _chestInstance.GetComponent<Animator>();
            if (animator)
            {
                animator.enabled = false;
            }

            AnimationEventReceiver receiver = _chestInstance.GetComponent<AnimationEventReceiver>();
            if (receiver)
            {
                // Without this receiver on the prefab the popup never opens, since no timer is
                // used here.
                receiver.onAnimationEnd = OnPlayOpenAnimationCompleted;
            }

            AssetManager.Instance.UnLoadAsset(RAID_CHEST);
        }
    }

    private void OnClicked()
    {
        PlayOpenAnimation();
    }

    private void PlayOpenAnimation()
    {
        Animator animator = _chestInstance.GetComponent<Animator>();
        if (animator)
        {
            animator.enabled = true;
        }
        AudioManager.Instance.PlaySound("sfx_dragon_knight_open_chest");
    }

    private void OnPlayOpenAnimationCompleted()
    {
        // Recreated before the popup so the room shows a closed chest again.
        Clear();
        CreateChest();

        var parameter = new DungeonMopupInventoryPopup.Parameter
        {
            raidChest = _currentRoom.AllRaidChest[0],
            floor = _currentRoom.Floor,
            x = _currentRoom.RoomX,
            y = _currentRoom.RoomY
        };
        UIManager.inst.OpenPopup("DragonKnight/DungeonMopupInventoryPopup", parameter); 
    }
}
