using System.Collections.Generic;
using UnityEngine;
using UI;

/// <summary>
/// Plays the reward fly-in: the rewards are queued in items / items2 / itemsTL / Ress, then a
/// Collect call hands them to a new RewardsCollectionAnimationClip, which spreads them around the
/// root of their kind, holds them, and folds them into the end point of their kind (the HUD).
/// The clip is removed when its longest animation is over. The roots, end points, gaps and times
/// are the layout every clip reads.
/// </summary>
public class RewardsCollectionAnimator : MonoBehaviour
{
    public GameObject itemsRoot;
    public Transform itemsEnd;
    public Transform itemsTLEnd;
    public GameObject resRoot;
    public Transform resEnd;
    public GameObject xpRoot;
    public Transform xpEnd;
    public GameObject powerRoot;
    public Transform powerEnd;
    public GameObject scoreRoot;
    public Transform scoreEnd;
    public GameObject blessRoot;
    public Transform blessEnd;

    public float spreadTime = 0.5f;
    public float holdTime = 1f;
    public float foldTime = 0.5f;
    public float flyTime = 0.8f;
    public float itemGapX = 120f;
    public float itemGapY = 120f;
    public float resGapX = 150f;
    public float resGapY = 100f;
    public int maxnuminoneline = 5;

    public List<ItemRewardInfo.Data> items = new List<ItemRewardInfo.Data>();
    public List<Item2RewardInfo.Data> items2 = new List<Item2RewardInfo.Data>();
    public List<Item2RewardInfo.Data> itemsTL = new List<Item2RewardInfo.Data>();
    public List<ResRewardsInfo.Data> Ress = new List<ResRewardsInfo.Data>();

    /// <summary>
    /// Seconds a clip waits after its longest animation before it is removed.
    /// </summary>
    private const float FINISH_MARGIN = 0.5f;

    private static RewardsCollectionAnimator _instance;

    private int _blockingClips;

    public static RewardsCollectionAnimator Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject prefab = AssetManager.Instance.HandyLoad(UIManager.COMMON_PATH + "RewardsCollectionAnimator", typeof(GameObject)) as GameObject;
                GameObject go = NGUITools.AddChild(UIManager.inst.ui2DOverlayCamera.gameObject, prefab);
                _instance = go.GetComponent<RewardsCollectionAnimator>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// True while a collection asked for the touch blocker plays; the clips then also play the
    /// particles of the rewards.
    /// </summary>
    public bool NeedBlocker
    {
        get { return _blockingClips > 0; }
    }

    /// <summary>
    /// Empties every queue.
    /// </summary>
    public void Clear()
    {
        items.Clear();
        items2.Clear();
        itemsTL.Clear();
        Ress.Clear();
    }

    public ItemRewardInfo.Data GetIRID(string icon, int count)
    {
        ItemRewardInfo.Data data = new ItemRewardInfo.Data();
        data.icon = icon;
        data.count = count;
        return data;
    }

    /// <summary>
    /// The fly-in entry of a resource named by key ("food", "wood", "ore", "silver", "steel"; any
    /// other is gold) and its amount.
    /// </summary>
    public ResRewardsInfo.Data GetRRID(KeyValuePair<string, int> resource)
    {
        ResRewardsInfo.Data data = new ResRewardsInfo.Data();
        data.count = resource.Value;
        string key = resource.Key == null ? string.Empty : resource.Key.ToLowerInvariant();
        if (key.Contains("food"))
        {
            data.rt = ResRewardsInfo.ResType.Food;
        }
        else if (key.Contains("wood"))
        {
            data.rt = ResRewardsInfo.ResType.Wood;
        }
        else if (key.Contains("ore"))
        {
            data.rt = ResRewardsInfo.ResType.Ore;
        }
        else if (key.Contains("silver"))
        {
            data.rt = ResRewardsInfo.ResType.Silver;
        }
        else if (key.Contains("steel"))
        {
            data.rt = ResRewardsInfo.ResType.Steel;
        }
        else
        {
            data.rt = ResRewardsInfo.ResType.Coin;
        }
        return data;
    }

    public void CollectItems(bool needBlocker = false)
    {
        if (items.Count == 0)
        {
            return;
        }
        RewardsCollectionAnimationClip clip = CreateClip(needBlocker);
        clip.items = new List<ItemRewardInfo.Data>(items);
        items.Clear();
        clip.StartCoroutine(clip.BeginCollectItem(0f));
        Finish(clip, spreadTime + holdTime + foldTime, needBlocker);
    }

    public void CollectItems2(bool needBlocker = false)
    {
        if (items2.Count == 0)
        {
            return;
        }
        RewardsCollectionAnimationClip clip = CreateClip(needBlocker);
        clip.items2 = new List<Item2RewardInfo.Data>(items2);
        items2.Clear();
        clip.StartCoroutine(clip.BeginCollectItem2(0f));
        Finish(clip, spreadTime + holdTime + foldTime, needBlocker);
    }

    public void CollectItemsTL(bool needBlocker = false)
    {
        if (itemsTL.Count == 0)
        {
            return;
        }
        RewardsCollectionAnimationClip clip = CreateClip(needBlocker);
        clip.itemsTL = new List<Item2RewardInfo.Data>(itemsTL);
        itemsTL.Clear();
        clip.StartCoroutine(clip.BeginCollectItemTL(0f));
        Finish(clip, spreadTime + holdTime + foldTime, needBlocker);
    }

    public void CollectResource(bool needBlocker = false)
    {
        if (Ress.Count == 0)
        {
            return;
        }
        RewardsCollectionAnimationClip clip = CreateClip(needBlocker);
        clip.Ress = new List<ResRewardsInfo.Data>(Ress);
        Ress.Clear();
        clip.StartCoroutine(clip.BeginCollectRes(0f));
        Finish(clip, spreadTime + holdTime + foldTime, needBlocker);
    }

    public void CollectXP(int xp)
    {
        RewardsCollectionAnimationClip clip = CreateClip(false);
        clip.mXP = xp;
        clip.StartCoroutine(clip.BeginCollectXP(0f));
        Finish(clip, spreadTime + holdTime + flyTime, false);
    }

    public void CollectCoins()
    {
        RewardsCollectionAnimationClip clip = CreateClip(false);
        clip.StartCoroutine(clip.BeginCollectCoins(0f));
        Finish(clip, spreadTime + holdTime + flyTime, false);
    }

    public void CollectBlessing(long blessing, bool needBlocker = false)
    {
        RewardsCollectionAnimationClip clip = CreateClip(needBlocker);
        clip.mBlessing = blessing;
        clip.StartCoroutine(clip.BeginCollectBlessing(0f));
        Finish(clip, spreadTime + holdTime + flyTime, needBlocker);
    }

    private RewardsCollectionAnimationClip CreateClip(bool needBlocker)
    {
        GameObject go = new GameObject("RewardsCollectionAnimationClip");
        go.layer = gameObject.layer;
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        if (needBlocker)
        {
            _blockingClips++;
            UIManager.inst.ShowManualBlocker();
        }
        return go.AddComponent<RewardsCollectionAnimationClip>();
    }

    /// <summary>
    /// Removes the clip (and lifts its blocker) once its animation of the given length is over.
    /// </summary>
    private void Finish(RewardsCollectionAnimationClip clip, float duration, bool needBlocker)
    {
        clip.onAllCollectFinished = delegate(GameObject go)
        {
            if (needBlocker)
            {
                _blockingClips--;
                if (_blockingClips <= 0)
                {
                    _blockingClips = 0;
                    UIManager.inst.HideManualBlocker();
                }
            }
            Destroy(go);
        };
        clip.StartCoroutine(clip.InvokeFinishCallback(duration + FINISH_MARGIN));
    }
}
