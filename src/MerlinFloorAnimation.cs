/*
 * Runs the move from one tower floor to the next using two floor items. The source scrolls down by
 * one screen height while the target slides in from above into the resting position, and a
 * coroutine raises the caller's callback after the same duration. Each floor item is created from
 * a prefab the first time it is needed and reused afterwards, and SetCurrentRoomData only prepares
 * the target floor without animating.
 */
using System.Collections;
using UnityEngine;

public class MerlinFloorAnimation : MonoBehaviour
{
    [SerializeField]
    private MerlinFloorItem _sourceRoomItem;
    [SerializeField]
    private MerlinFloorItem _targetRoomItem;

    private const float ANIM_DURATION = 0.3f;
    /// <summary>
    /// Resting y of a floor; HEIGHT is one floor's travel, so the source goes 472 to -494 and the
    /// target goes 1438 to 472.
    /// </summary>
    private const float ORIGION_Y = 472f;
    private const float HEIGHT = 966f;
    private string _sourceRoomResource;
    private string _targetRoomResource;

    void CreateFloorItem(UserMerlinTowerData userMerlinTowerData, ref string currentResource, ref MerlinFloorItem roomItem)
    {
        // Creates the floor only when its field is still empty, so later calls reuse the same
        // object and resource path.
        if (roomItem == null)
        {
            currentResource = "Prefab/MerlinTower/MerlinFloor_1";

            //create room;
            if (roomItem)
            {
                Destroy(roomItem.gameObject);
            }
            GameObject roomObject = Instantiate(AssetManager.Instance.Load(currentResource, null)) as GameObject;
            // The asset is unloaded right after instantiation; the new instance is kept.
            AssetManager.Instance.UnLoadAsset(currentResource, null, null);
            roomObject.transform.SetParent(transform);
            roomObject.transform.localPosition = Vector3.zero;
            roomObject.transform.localScale = Vector3.one;
            // The instance is placed on this object's layer so it renders with the rest of the UI.
            NGUITools.SetLayer(roomObject, this.gameObject.layer);
            roomItem = roomObject.GetComponent<MerlinFloorItem>();
            roomItem.FitHorizonal();
        }
    }

    public Vector3 GetDoorPosition()
    {
        if (_targetRoomItem != null)
        {
            return _targetRoomItem.DoorPosition;
        }
        // Returns Vector3.zero when no target floor has been created yet.
        return Vector3.zero;
    }

    public void SetCurrentRoomData(UserMerlinTowerData userMerlinTowerData)
    {
        CreateFloorItem(userMerlinTowerData, ref _targetRoomResource, ref _targetRoomItem);
        _targetRoomItem.SetRoom(userMerlinTowerData);
    }

    public void PlayAnimation(System.Action callback = null)
    {
        CreateFloorItem(MerlinTowerPayload.Instance.UserData, ref _sourceRoomResource, ref _sourceRoomItem);
        CreateFloorItem(MerlinTowerPayload.Instance.UserData, ref _targetRoomResource, ref _targetRoomItem);
        _sourceRoomItem.SetRoom(MerlinTowerPayload.Instance.UserData);
        _targetRoomItem.SetRoom(MerlinTowerPayload.Instance.UserData);
        AudioManager.Instance.PlaySound("sfx_dragon_knight_move", false);
        PlayUpAnimation();
        // The callback waits only for ANIM_DURATION, not for the tweens, so both use the same
        // constant.
        StartCoroutine(AnimationCallbackCoroutine(callback));
    }

    IEnumerator AnimationCallbackCoroutine(System.Action callback)
    {
        yield return new WaitForSeconds(ANIM_DURATION);
        if (callback != null)
        {
            callback();
        }
    }

    public MerlinFloorItem GetTargetFloorItem()
    {
        return _targetRoomItem;
    }

    public void SetSourceRoomEnabled(bool enabled)
    {
        if (_sourceRoomItem)
        {
            _sourceRoomItem.gameObject.SetActive(enabled);
        }
    }

    #region Animation

    protected void PlayUpAnimation()
    {
        // The source floor is shown before it moves, because SetSourceRoomEnabled may have hidden
        // it earlier.
        SetSourceRoomEnabled(true);
        _sourceRoomItem.MoveTo(0.0f, ORIGION_Y, 0.0f, ORIGION_Y - HEIGHT, ANIM_DURATION);
        _sourceRoomItem.SetAlpha(1.0f);
        _sourceRoomItem.SetScale(1.0f);

        _targetRoomItem.MoveTo(0.0f, ORIGION_Y + HEIGHT, 0.0f, ORIGION_Y, ANIM_DURATION);
        _targetRoomItem.SetAlpha(1.0f);
        _targetRoomItem.SetScale(1.0f);
    }

    #endregion Animation
}
