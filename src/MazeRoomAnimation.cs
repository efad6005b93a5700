/*
 * Runs the transition between two maze room views: a source slot for the room being left and a
 * target slot for the room entered. CreateRoomItem builds each slot from its floor's background
 * prefab and keeps the instance while the background path stays the same. PlayAnimation refreshes
 * both slots, picks a scroll direction from the room coordinates or a fade, and schedules the
 * caller's callback on its own timer. Queries and shakes act on the target slot, which is the room
 * left on screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class MazeRoomAnimation : MonoBehaviour
{
    public enum AnimationMode
    {
        Scroll,
        FadeOutIn
    }

    /// <summary>
    /// Length in seconds of every tween here and of the delay before the PlayAnimation callback.
    /// </summary>
    private const float ANIM_DURATION = 0.3f;
    /// <summary>
    /// Local y at which a shown room rests; every animation starts or ends a room here.
    /// </summary>
    private const float ORIGION_Y = 472;
    private const float HEIGHT = 966;

	[SerializeField]
	private MazeRoomItem _sourceRoomItem;
	[SerializeField]
	private MazeRoomItem _targetRoomItem;
    /// <summary>
    /// Background path of the source slot's current instance, compared in CreateRoomItem to decide
    /// whether to rebuild.
    /// </summary>
    private string _sourceRoomResource;
    private string _targetRoomResource;
    
    public void Start()
    {
    }

    /// <summary>
    /// Updates the caller's slot and path fields in place through the ref parameters. A new
    /// instance replaces the old one only when the slot is empty or the floor config names a
    /// different background path. Otherwise the existing instance is kept, so callers still call
    /// SetRoom afterwards.
    /// </summary>
    private void CreateRoomItem(Room room, ref string currentResource, ref MazeRoomItem roomItem)
    {
        DungeonMainStaticInfo config = ConfigManager.inst.DB_DungeonMain.Get(room.FloorInternalId);
        if (roomItem == null || currentResource != config.RoomBackgroundPath)
        {
            currentResource = config.RoomBackgroundPath;
            if (roomItem)
            {
                GameObject.Destroy(roomItem.gameObject);
            }
            UnityEngine.Object room1Prefab = AssetManager.Instance.Load(currentResource);
            GameObject room1 = GameObject.Instantiate(room1Prefab) as GameObject;
            AssetManager.Instance.UnLoadAsset(currentResource);
            room1.transform.SetParent(this.transform);
            room1.transform.localPosition = Vector3.zero;
            room1.transform.localScale = Vector3.one;
            roomItem = room1.GetComponent<MazeRoomItem>();

            // Also sets RoomXRange, which the side scrolls use as their slide distance.
            roomItem.FitHorizonal();
        }
    }

    /// <summary>
    /// Shows a room without a transition by refreshing only the target slot; the source slot is
    /// left untouched.
    /// </summary>
    public void SetCurrentRoomData(Room room)
    {
        CreateRoomItem(room, ref _targetRoomResource, ref _targetRoomItem);
        _targetRoomItem.SetRoom(room);
    }

    public void PlayAnimation(Room source, Room target, Action callback = null, AnimationMode animationMode = AnimationMode.Scroll)
    {
        CreateRoomItem(source, ref _sourceRoomResource, ref _sourceRoomItem);
        CreateRoomItem(target, ref _targetRoomResource, ref _targetRoomItem);
        _sourceRoomItem.SetRoom(source);
        _targetRoomItem.SetRoom(target);

        // Direction is chosen in a fixed order: a deeper floor wins over X, and X wins over Y. For
        // example, source (floor 1, x 2) to target (floor 1, x 1) takes the left branch. If the
        // floor goes up or nothing differs, no scroll runs, but the callback below still fires.
        if (animationMode == AnimationMode.Scroll)
        {
            if (source.Floor < target.Floor)
            {
                AudioManager.Instance.PlaySound("sfx_dragon_knight_floor_exit");
                PlayDownAnimation(source, target);
            }
            else if (source.RoomX < target.RoomX)
            {
                AudioManager.Instance.PlaySound("sfx_dragon_knight_move");
                PlayRightAnimation(source, target);
            }
            else if (source.RoomX > target.RoomX)
            {
                AudioManager.Instance.PlaySound("sfx_dragon_knight_move");
                PlayLeftAnimation(source, target);
            }
            else if (source.RoomY < target.RoomY)
            {
                AudioManager.Instance.PlaySound("sfx_dragon_knight_move");
                PlayForwardAnimation(source, target);
            }
            else if (source.RoomY > target.RoomY)
            {
                AudioManager.Instance.PlaySound("sfx_dragon_knight_move");
                PlayBackwardAnimation(source, target);
            }
        }
        else if (animationMode == AnimationMode.FadeOutIn)
        {
            StartCoroutine(PlayFadeOutInAnimation(source, target));
        }

        // Independent of the chosen animation, so the callback comes ANIM_DURATION after this call
        // in every mode.
        StartCoroutine(AnimationCallbackCoroutine(callback));
    }

    private IEnumerator AnimationCallbackCoroutine(Action callback)
    {
        yield return new WaitForSeconds(ANIM_DURATION);
        if (callback != null)
        {
            callback();
        }
    }

    public Transform GetRoomGroundTransform()
    {
        if (_targetRoomItem)
        {
            return _targetRoomItem.GetRoomGroundTransform();
        }
        else
        {
            return null;
        }
    }

    public void ShakeRoom()
    {
        if (_targetRoomItem)
        {
            _targetRoomItem.Shake();
        }
    }

    public void SmallShakeRoom()
    {
        if (_targetRoomItem)
        {
            _targetRoomItem.SmallShakeRoom();
        }
    }

    public MazeRoomItem GetTargetRoomItem()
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

    /// <summary>
    /// Fades the source out over one ANIM_DURATION, then fades the target in over a second one. The
    /// target starts at alpha 0 so it stays hidden during the first half.
    /// </summary>
    protected IEnumerator PlayFadeOutInAnimation(Room source, Room target)
    {
        SetSourceRoomEnabled(true);
        _sourceRoomItem.SetPosition(0, ORIGION_Y);
        _sourceRoomItem.SetScale(1);
        _sourceRoomItem.SetAlpha(1);
        _sourceRoomItem.AlphaTo(1, 0, ANIM_DURATION);
        _targetRoomItem.SetPosition(0, ORIGION_Y);
        _targetRoomItem.SetScale(1);
        _targetRoomItem.SetAlpha(0);
        yield return new WaitForSeconds(ANIM_DURATION);
        _targetRoomItem.AlphaTo(0, 1, ANIM_DURATION);
    }

    /// <summary>
    /// Zoom in: the source grows from 1 to 1.4 while fading out, and the target grows from 0.6 to 1
    /// while fading in.
    /// </summary>
    protected void PlayForwardAnimation(Room source, Room target)
    {
        SetSourceRoomEnabled(true);
        _sourceRoomItem.SetPosition(0, ORIGION_Y);
        _sourceRoomItem.AlphaTo(1, 0, ANIM_DURATION);
        _sourceRoomItem.ScaleTo(1, 1.4f, ANIM_DURATION);

        _targetRoomItem.SetPosition(0, ORIGION_Y);
        _targetRoomItem.AlphaTo(0, 1, ANIM_DURATION);
        _targetRoomItem.ScaleTo(0.6f, 1f, ANIM_DURATION);
    }

    /// <summary>
    /// Mirror of the forward zoom: the source shrinks to 0.6 while the target shrinks from 1.4 to
    /// 1.
    /// </summary>
    protected void PlayBackwardAnimation(Room source, Room target)
    {
        SetSourceRoomEnabled(true);

        _sourceRoomItem.SetPosition(0, ORIGION_Y);
        _sourceRoomItem.AlphaTo(1, 0, ANIM_DURATION);
        _sourceRoomItem.ScaleTo(1, 0.6f, ANIM_DURATION);

        _targetRoomItem.SetPosition(0, ORIGION_Y);
        _targetRoomItem.AlphaTo(0, 1, ANIM_DURATION);
        _targetRoomItem.ScaleTo(1.4f, 1f, ANIM_DURATION);
    }

    /// <summary>
    /// The source slides from x 0 to +RoomXRange while the target enters from -RoomXRange. Alpha
    /// and scale are reset in case an earlier fade or zoom changed them.
    /// </summary>
    protected void PlayLeftAnimation(Room source, Room target)
    {
        SetSourceRoomEnabled(true);
        _sourceRoomItem.MoveTo(0, ORIGION_Y, _sourceRoomItem.RoomXRange, ORIGION_Y, ANIM_DURATION);
        _sourceRoomItem.SetAlpha(1);
        _sourceRoomItem.SetScale(1);
        _targetRoomItem.MoveTo(-_targetRoomItem.RoomXRange, ORIGION_Y, 0, ORIGION_Y, ANIM_DURATION);
        _targetRoomItem.SetAlpha(1);
        _targetRoomItem.SetScale(1);

    }

    protected void PlayRightAnimation(Room source, Room target)
    {
        SetSourceRoomEnabled(true);
        _sourceRoomItem.MoveTo(0, ORIGION_Y, -_sourceRoomItem.RoomXRange, ORIGION_Y, ANIM_DURATION);
        _sourceRoomItem.SetAlpha(1);
        _sourceRoomItem.SetScale(1);
        _targetRoomItem.MoveTo(_targetRoomItem.RoomXRange, ORIGION_Y, 0, ORIGION_Y, ANIM_DURATION);
        _targetRoomItem.SetAlpha(1);
        _targetRoomItem.SetScale(1);
    }

    /// <summary>
    /// Both rooms move up by HEIGHT: the source goes from y 472 to 966 + 472 = 1438, and the target
    /// from -966 + 472 = -494 to 472.
    /// </summary>
    protected void PlayDownAnimation(Room source, Room target)
    {
        SetSourceRoomEnabled(true);
        float distance = HEIGHT + ORIGION_Y;
        _sourceRoomItem.MoveTo(0, ORIGION_Y, 0, distance, ANIM_DURATION);
        _sourceRoomItem.SetAlpha(1);
        _sourceRoomItem.SetScale(1);
        _targetRoomItem.MoveTo(0, -HEIGHT + ORIGION_Y, 0, ORIGION_Y, ANIM_DURATION);
        _targetRoomItem.SetAlpha(1);
        _targetRoomItem.SetScale(1);
    }
}
