/*
 * Plays reward pickup animations for items, scores, resources, XP, power, blessing and coins. Each
 * kind starts with a Begin... coroutine that waits a delay and then asks AssetManager to load that
 * kind's prefab asynchronously; the load callback clones the prefab under this object's parent.
 * List kinds spread their clones from a root out to computed positions, hold, then fold into an
 * end point, and the first clone's iTween oncomplete runs a handler that destroys the clones,
 * clears and nulls the data list, and raises that kind's finished action. XP, power and blessing
 * show one label, then fly toward an end point. Timings and anchors all come from
 * RewardsCollectionAnimator.Instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Rewards collection animation clip.
/// it's controlled by RewardsCollectionAnimator.cs
/// it contains 2 parts, part1 is spread out from center and part2 is fold into center.
/// </summary>

public class RewardsCollectionAnimationClip : MonoBehaviour
{
    /// <summary>
    /// Prefab paths passed to AssetManager; each Begin... coroutine loads exactly one of them, and
    /// InvokeFinishCallback passes four of them to UnLoadAsset.
    /// </summary>
    private const string itemPrefab = "Prefab/UI/Common/CollectedItem";
    private const string itemPrefab2 = "Prefab/UI/Common/CollectedItem2";
    private const string itemPrefabTL = "Prefab/UI/Common/CollectedItemTL";
    private const string xpPrefab = "Prefab/UI/Common/CollectedXP";
    private const string powerPrefab = "Prefab/UI/Common/CollectedPower";
    private const string resPrefab = "Prefab/UI/Common/CollectedResource";
    private const string coinPrefab = "Prefab/UI/Common/CollectedCoin";
    private const string scorePrefab = "Prefab/UI/Common/CollectedScore";
    private const string blessPrefab = "Prefab/UI/Common/CollectedBlessing";

    /// <summary>
    /// Data for the basic item run; its Count sets how many clones are made and positions computed.
    /// OnItemCollectComplete sets it to null, so it must be assigned again before the next
    /// BeginCollectItem.
    /// </summary>
    [HideInInspector]
    public List<ItemRewardInfo.Data> items;
    /// <summary>
    /// Feeds the second item prefab; it shares itemsPos and itemsGO with items and itemsTL.
    /// </summary>
    public List<Item2RewardInfo.Data> items2;
    /// <summary>
    /// Feeds the TL item prefab; laid out like items but folded toward itemsTLEnd.
    /// </summary>
    public List<Item2RewardInfo.Data> itemsTL;
    public List<RewardScoreInfo.Data> scores;
    /// <summary>
    /// Filled through ref by Utils.ArrangePositionMode2; entry i is the local spread target for
    /// item clone i.
    /// </summary>
    private List<Vector3> itemsPos = new List<Vector3>();
    /// <summary>
    /// Live clones from all three item runs; each item complete handler destroys every entry here
    /// and empties the list.
    /// </summary>
    private List<GameObject> itemsGO = new List<GameObject>();

    /// <summary>
    /// Spread targets and live clones for the score run, used the same way as the item pair above.
    /// </summary>
    private List<Vector3> scorePos = new List<Vector3>();
    private List<GameObject> scoreGO = new List<GameObject>();

    /// <summary>
    /// Data for the resource run; nulled by OnResCollectComplete, so it needs a new list before the
    /// next BeginCollectRes.
    /// </summary>
    [HideInInspector]
    public List<ResRewardsInfo.Data> Ress;

    /// <summary>
    /// Per-kind finished actions; all three item runs raise onItemCollectFinished, while blessing
    /// and coin runs raise none.
    /// </summary>
    public System.Action onItemCollectFinished;
    public System.Action onXPCollectFinished;
    public System.Action onPowerCollectFinished;
    public System.Action onResCollectFinished;
    public System.Action onScoreCollectFinished;
    /// <summary>
    /// Raised by InvokeFinishCallback with this component's GameObject as its argument.
    /// </summary>
    public System.Action<GameObject> onAllCollectFinished;
    /// <summary>
    /// Values shown by the single-label runs. mXP and mPower are read when the prefab load
    /// completes; mBlessing is read right after the delay in BeginCollectBlessing.
    /// </summary>
    public int mXP;
    internal int mPower;
    internal long mBlessing;
    /// <summary>
    /// The 5 is only an initial capacity; ArrangePositionMode2 and Add grow these lists as needed.
    /// </summary>
    private List<Vector3> ressPos = new List<Vector3>(5);
    private List<GameObject> ressGO = new List<GameObject>(5);

    /// <summary>
    /// After the delay, calls UnLoadAsset for four prefab paths with freshly built callbacks, then
    /// notifies onAllCollectFinished. Like the other Begin methods it does nothing unless run
    /// through StartCoroutine.
    /// </summary>
    public IEnumerator InvokeFinishCallback(float time)
    {
        yield return new WaitForSeconds(time);

        AssetManager.Instance.UnLoadAsset(itemPrefab, null, CollectItemCallback());

        AssetManager.Instance.UnLoadAsset(xpPrefab, null, CollectXPCallback());

        AssetManager.Instance.UnLoadAsset(resPrefab, null, CollectResCallback());

        AssetManager.Instance.UnLoadAsset(coinPrefab, null, CollectCoinCallback());

        if (onAllCollectFinished != null)
            onAllCollectFinished(this.gameObject);
    }

    /// <summary>
    /// Waits time seconds, then starts the async load; the callback acts only when the load reports
    /// success.
    /// </summary>
    public IEnumerator BeginCollectItem(float time)
    {
        yield return new WaitForSeconds(time);
        AssetManager.Instance.LoadAsync(itemPrefab, CollectItemCallback(), null);
    }
    public IEnumerator BeginCollectItem2(float time)
    {
        yield return new WaitForSeconds(time);
        AssetManager.Instance.LoadAsync(itemPrefab2, CollectItemCallback2(), null);
    }
    public IEnumerator BeginCollectItemTL(float time)
    {
        yield return new WaitForSeconds(time);
        AssetManager.Instance.LoadAsync(itemPrefabTL, CollectItemTLCallback(), null);
    }
    public IEnumerator BeginCollectScore(float time)
    {
        yield return new WaitForSeconds(time);
        AssetManager.Instance.LoadAsync(scorePrefab, CollectScoreCallback(), null);
    }

    /// <summary>
    /// Builds the load callback. When ret is false nothing runs: no clones appear and
    /// onItemCollectFinished is never raised.
    /// </summary>
    private System.Action<Object,bool> CollectItemCallback()
    {
        System.Action<Object, bool> cb = delegate (Object obj, bool ret)
        {
            if (ret)
            {
                // Positions are computed from items.Count at load completion, so items must be
                // filled before the load finishes.
                CalculateItemsPosition(items.Count);
                StartCoroutine(PlayItemCollectionAnimation(obj));
            }
        };
        return cb;
    }

    private System.Action<Object, bool> CollectItemTLCallback()
    {
        System.Action<Object, bool> cb = delegate (Object obj, bool ret)
        {
            if (ret)
            {
                // Uses the same root, gaps and itemsPos as the basic item layout.
                CalculateItemsTLPosition(itemsTL.Count);
                StartCoroutine(PlayItemTLCollectionAnimation(obj));
            }
        };
        return cb;
    }

    private System.Action<Object, bool> CollectItemCallback2()
    {
        System.Action<Object, bool> cb = delegate (Object obj, bool ret)
        {
            if (ret)
            {
                // The second item run reuses the basic item layout, sized by items2.Count.
                CalculateItemsPosition(items2.Count);
                StartCoroutine(PlayItem2CollectionAnimation(obj));
            }
        };

        return cb;
    }

    private System.Action<Object, bool> CollectScoreCallback()
    {
        System.Action<Object, bool> cb = delegate (Object obj, bool ret)
        {
            if (ret)
            {
                // Positions are sized from scores.Count at load time, so scores must be set before
                // the load finishes.
                CalculateScoresPosition(scores.Count);
                StartCoroutine(PlayScoreCollectionAnimation(obj));
            }
        };

        return cb;
    }

    /// <summary>
    /// Arranges score targets around scoreRoot using the item gaps and the same per-line limit,
    /// writing into scorePos.
    /// </summary>
    private void CalculateScoresPosition(int count)
    {
        Utils.ArrangePositionMode2(RewardsCollectionAnimator.Instance.scoreRoot.transform.localPosition,
            count, RewardsCollectionAnimator.Instance.itemGapX, RewardsCollectionAnimator.Instance.itemGapY, ref scorePos, RewardsCollectionAnimator.Instance.maxnuminoneline);
    }

    /// <summary>
    /// Plays the score collection animation.
    /// </summary>
    /// <returns>The score collection animation.</returns>
    /// <param name="obj">Object.</param>
    private IEnumerator PlayScoreCollectionAnimation(Object obj)
    {
        // Spread phase: every clone starts where DuplicateGOB placed it and moves linearly in
        // local space to scorePos[i] over spreadTime; for three scores this makes three clones and
        // three tweens started in the same frame.
        for (var i = 0; i < scores.Count; i++)
        {
            GameObject go = Utils.DuplicateGOB(obj as GameObject, this.transform.parent);
            go.GetComponent<RewardScoreInfo>().SeedData(scores[i]);
            go.GetComponent<Animator>().Play("spread");
            scoreGO.Add(go);

            Hashtable param = iTween.Hash("position", scorePos[i],
                "time", RewardsCollectionAnimator.Instance.spreadTime,
                "easetype", iTween.EaseType.linear,
                "islocal", true);

            iTween.MoveTo(go, param);
        }

        // Waits for the spread to end and then the hold; for example spreadTime 0.5 and holdTime 1
        // start the fold 1.5 seconds after the clones appear.
        yield return new WaitForSeconds(RewardsCollectionAnimator.Instance.spreadTime + RewardsCollectionAnimator.Instance.holdTime);

        //when finish drawing items, get back
        for (var i = 0; i < scores.Count; i++)
        {
            Hashtable param = iTween.Hash("position", RewardsCollectionAnimator.Instance.scoreEnd.localPosition,
                "time", RewardsCollectionAnimator.Instance.foldTime,
                "easetype", iTween.EaseType.easeInBack,
                "islocal", true);

            // Only clone 0 carries the oncomplete, so cleanup runs once. All clones share foldTime
            // and start together, so they arrive together. With an empty scores list no oncomplete
            // is registered, and OnScoreCollectComplete and onScoreCollectFinished never run.
            if (i == 0)
            {
                // iTween finds this handler by its name on oncompletetarget, so renaming the
                // method stops the cleanup without any compile error.
                param.Add("oncomplete", "OnScoreCollectComplete");
                param.Add("oncompletetarget", this.gameObject);
            }
            scoreGO[i].name = "canbedelete";
            iTween.MoveTo(scoreGO[i], param);
            scoreGO[i].GetComponent<Animator>().Play("fold");
        }
    }

    /// <summary>
    /// Arranges item targets around itemsRoot with itemGapX, itemGapY and maxnuminoneline, writing
    /// into itemsPos.
    /// </summary>
    private void CalculateItemsPosition(int count)
    {
        Utils.ArrangePositionMode2(RewardsCollectionAnimator.Instance.itemsRoot.transform.localPosition,
            count, RewardsCollectionAnimator.Instance.itemGapX, RewardsCollectionAnimator.Instance.itemGapY, ref itemsPos, RewardsCollectionAnimator.Instance.maxnuminoneline);
    }

    private void CalculateItemsTLPosition(int count)
    {
        Utils.ArrangePositionMode2(RewardsCollectionAnimator.Instance.itemsRoot.transform.localPosition,
            count, RewardsCollectionAnimator.Instance.itemGapX, RewardsCollectionAnimator.Instance.itemGapY, ref itemsPos, RewardsCollectionAnimator.Instance.maxnuminoneline);
    }



    /// <summary>
    /// Plays the item collection animation.
    /// </summary>
    /// <returns>The item collection animation.</returns>
    /// <param name="obj">Object.</param>
    private IEnumerator PlayItemCollectionAnimation(Object obj)
    {
        for (var i = 0; i < items.Count; i++)
        {
            GameObject go = Utils.DuplicateGOB(obj as GameObject, this.transform.parent);

            // When the animator requests a blocker, every particle system under the clone is
            // started explicitly.
            if (RewardsCollectionAnimator.Instance.NeedBlocker)
            {
                ParticleSystem[] pss = go.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem ps in pss)
                    ps.Play();
            }

            go.GetComponent<ItemRewardInfo>().SeedData(items[i]);
            go.GetComponent<Animator>().Play("spread");
            itemsGO.Add(go);

            // Indexing itemsPos[i] relies on CalculateItemsPosition having produced at least
            // items.Count entries just before this coroutine started.
            Hashtable param = iTween.Hash("position", itemsPos[i],
                "time", RewardsCollectionAnimator.Instance.spreadTime,
                "easetype", iTween.EaseType.linear,
                "islocal", true);

            iTween.MoveTo(go, param);
        }

        yield return new WaitForSeconds(RewardsCollectionAnimator.Instance.spreadTime + RewardsCollectionAnimator.Instance.holdTime);

        //when finish drawing items, get back
        for (var i = 0; i < items.Count; i++)
        {
            // Fold phase: easeInBack first pulls each clone slightly backwards, then moves it into
            // itemsEnd over foldTime.
            Hashtable param = iTween.Hash("position", RewardsCollectionAnimator.Instance.itemsEnd.localPosition,
                "time", RewardsCollectionAnimator.Instance.foldTime,
                "easetype", iTween.EaseType.easeInBack,
                "islocal", true);

            if (i == 0)
            {
                param.Add("oncomplete", "OnItemCollectComplete");
                param.Add("oncompletetarget", this.gameObject);
            }
            itemsGO[i].name = "canbedelete";
            iTween.MoveTo(itemsGO[i], param);
            itemsGO[i].GetComponent<Animator>().Play("fold");
        }
    }

    private IEnumerator PlayItem2CollectionAnimation(Object obj)
    {
        for (var i = 0; i < items2.Count; i++)
        {
            GameObject go = Utils.DuplicateGOB(obj as GameObject, this.transform.parent);

            if (RewardsCollectionAnimator.Instance.NeedBlocker)
            {
                ParticleSystem[] pss = go.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem ps in pss)
                    ps.Play();
            }

            // Item2 clones take Item2RewardInfo data, while basic item clones take ItemRewardInfo.
            go.GetComponent<Item2RewardInfo>().SeedData(items2[i]);
            go.GetComponent<Animator>().Play("spread");
            itemsGO.Add(go);

            Hashtable param = iTween.Hash("position", itemsPos[i],
                "time", RewardsCollectionAnimator.Instance.spreadTime,
                "easetype", iTween.EaseType.linear,
                "islocal", true);

            iTween.MoveTo(go, param);
        }

        yield return new WaitForSeconds(RewardsCollectionAnimator.Instance.spreadTime + RewardsCollectionAnimator.Instance.holdTime);

        //when finish drawing items, get back
        for (var i = 0; i < items2.Count; i++)
        {
            Hashtable param = iTween.Hash("position", RewardsCollectionAnimator.Instance.itemsEnd.localPosition,
                "time", RewardsCollectionAnimator.Instance.foldTime,
                "easetype", iTween.EaseType.easeInBack,
                "islocal", true);

            if (i == 0)
            {
                // Routes completion to the item2 handler, which empties items2 rather than items.
                param.Add("oncomplete", "OnItem2CollectComplete");
                param.Add("oncompletetarget", this.gameObject);
            }

            itemsGO[i].name = "canbedelete";
            iTween.MoveTo(itemsGO[i], param);
            itemsGO[i].GetComponent<Animator>().Play("fold");
        }
    }

    private IEnumerator PlayItemTLCollectionAnimation(Object obj)
    {
        for (var i = 0; i < itemsTL.Count; i++)
        {
            GameObject go = Utils.DuplicateGOB(obj as GameObject, this.transform.parent);

            if (RewardsCollectionAnimator.Instance.NeedBlocker)
            {
                ParticleSystem[] pss = go.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem ps in pss)
                    ps.Play();
            }

            // TL clones use the Item2RewardInfo component with itemsTL data.
            go.GetComponent<Item2RewardInfo>().SeedData(itemsTL[i]);
            go.GetComponent<Animator>().Play("spread");
            itemsGO.Add(go);

            Hashtable param = iTween.Hash("position", itemsPos[i],
                "time", RewardsCollectionAnimator.Instance.spreadTime,
                "easetype", iTween.EaseType.linear,
                "islocal", true);

            iTween.MoveTo(go, param);
        }

        yield return new WaitForSeconds(RewardsCollectionAnimator.Instance.spreadTime + RewardsCollectionAnimator.Instance.holdTime);

        //when finish drawing items, get back
        for (var i = 0; i < itemsTL.Count; i++)
        {
            // The TL run differs from the other item runs mainly here, folding toward itemsTLEnd.
            Hashtable param = iTween.Hash("position", RewardsCollectionAnimator.Instance.itemsTLEnd.localPosition,
                "time", RewardsCollectionAnimator.Instance.foldTime,
                "easetype", iTween.EaseType.easeInBack,
                "islocal", true);

            if (i == 0)
            {
                param.Add("oncomplete", "OnItemTLCollectComplete");
                param.Add("oncompletetarget", this.gameObject);
            }

            itemsGO[i].name = "canbedelete";
            iTween.MoveTo(itemsGO[i], param);
            itemsGO[i].GetComponent<Animator>().Play("fold");
        }
    }

    /// <summary>
    /// Called by iTween when score clone 0 finishes folding. Each clone is unparented before
    /// Destroy, because Destroy takes effect only at the end of the frame, and this takes it out of
    /// the parent's hierarchy at once.
    /// </summary>
    public void OnScoreCollectComplete()
    {

        foreach (GameObject go in scoreGO)
        {
            go.transform.parent = null;
            Destroy(go);
        }

        scoreGO.Clear();
        scores.Clear();
        // Nulls the list, so a later score run needs a new scores list.
        scores = null;
        scorePos.Clear();

        if (onScoreCollectFinished != null)
            onScoreCollectFinished();
    }

    /// <summary>
    /// Cleanup for the basic item run; it destroys everything in itemsGO, including clones added by
    /// any other item run.
    /// </summary>
    public void OnItemCollectComplete()
    {

        foreach (GameObject go in itemsGO)
        {
            go.transform.parent = null;
            Destroy(go);
        }

        itemsGO.Clear();
        items.Clear();
        items = null;
        itemsPos.Clear();

        if (onItemCollectFinished != null)
            onItemCollectFinished();
    }
    /// <summary>
    /// Cleanup for the item2 run: same clone teardown, but it clears and nulls items2.
    /// </summary>
    public void OnItem2CollectComplete()
    {

        foreach (GameObject go in itemsGO)
        {
            go.transform.parent = null;
            Destroy(go);
        }

        itemsGO.Clear();
        items2.Clear();
        items2 = null;
        itemsPos.Clear();

        if (onItemCollectFinished != null)
            onItemCollectFinished();
    }
    /// <summary>
    /// Cleanup for the TL run: same clone teardown, but it clears and nulls itemsTL.
    /// </summary>
    public void OnItemTLCollectComplete()
    {

        foreach (GameObject go in itemsGO)
        {
            go.transform.parent = null;
            Destroy(go);
        }

        itemsGO.Clear();
        itemsTL.Clear();
        itemsTL = null;
        itemsPos.Clear();

        if (onItemCollectFinished != null)
            onItemCollectFinished();
    }

    /// <summary>
    /// Coin run: one clone is handed to VaultFunHelper.ShowCoinCollectEffect along with the parent
    /// of the HUD gold value and 15. This class raises no finished action and leaves the clone to
    /// that coroutine.
    /// </summary>
    public IEnumerator BeginCollectCoins(float time)
    {
        yield return new WaitForSeconds(time);
        AssetManager.Instance.LoadAsync(coinPrefab, CollectCoinCallback(), null);
    }



    private System.Action<Object, bool> CollectCoinCallback()
    {
        System.Action<Object, bool> cb = delegate (Object obj, bool ret)
        {
            if (ret)
            {
                GameObject go = Utils.DuplicateGOB(obj as GameObject, this.transform.parent);
                StartCoroutine(VaultFunHelper.Instance.ShowCoinCollectEffect(go, CitadelSystem.inst.mPublicHUD.mGoldValue.parent.transform, 15));
            }
        };

        return cb;
    }

    public IEnumerator BeginCollectXP(float time)
    {
        yield return new WaitForSeconds(time);
        AssetManager.Instance.LoadAsync(xpPrefab, CollectXPCallback(), null);
    }

    private System.Action<Object, bool> CollectXPCallback()
    {
        System.Action<Object, bool> cb = delegate (Object obj, bool ret)
        {
            if (ret)
            {
                // Passes the current mXP by value, so later changes to mXP do not affect this run.
                StartCoroutine(PlayXPCollectionAnimation(obj, mXP));
            }
        };

        return cb;
    }

    /// <summary>
    /// XP run: the label reads "+" plus the value, so 250 shows "+250", and it is placed at xpRoot.
    /// After spread plus hold, the label plays "fold" in place while a fly effect starts at the
    /// label's position and tweens to xpEnd over flyTime.
    /// </summary>
    private IEnumerator PlayXPCollectionAnimation(Object obj, int xp)
    {
        GameObject go = Utils.DuplicateGOB(obj as GameObject, this.transform.parent);
        go.GetComponentInChildren<UILabel>().text = "+" + xp.ToString();
        go.transform.localPosition = RewardsCollectionAnimator.Instance.xpRoot.transform.localPosition;
        yield return new WaitForSeconds(RewardsCollectionAnimator.Instance.spreadTime + RewardsCollectionAnimator.Instance.holdTime);
        Hashtable param = iTween.Hash("position", RewardsCollectionAnimator.Instance.xpEnd.localPosition,
               "time", RewardsCollectionAnimator.Instance.flyTime,
               "easetype", iTween.EaseType.linear,
               "islocal", true);
        go.GetComponent<Animator>().Play("fold");

        long flySfx = VfxManager.Instance.CreateAndPlay("Prefab/VFX/fx_EXP_fly", this.transform);
        IVfx vfx = VfxManager.Instance.Get(flySfx);
        vfx.gameObject.transform.localPosition = go.transform.localPosition;
        // The tween is applied to the effect object, not to the label.
        iTween.MoveTo(vfx.gameObject, param);
        // After flyTime the label is destroyed. Any iTween left on the effect is destroyed before
        // VfxManager.Delete releases the effect by its id.
        yield return new WaitForSeconds(RewardsCollectionAnimator.Instance.flyTime);

        go.transform.parent = null;
        Destroy(go);

        iTween it = vfx.gameObject.GetComponent<iTween>();
        if (null != it)
        {
            UnityEngine.Object.Destroy(it);
        }

        VfxManager.Instance.Delete(flySfx);

        // Plays the landing effect under the hero mini dialog, then raises onXPCollectFinished.
        VfxManager.Instance.CreateAndPlay("Prefab/VFX/fx_EXP", UI.UIManager.inst.publicHUD.heroMiniDlg.transform);
        if (onXPCollectFinished != null)
            onXPCollectFinished();
    }

    /// <summary>
    /// mBlessing is read only after the delay and captured by value in the load callback.
    /// </summary>
    public IEnumerator BeginCollectBlessing(float time)
    {
        yield return new WaitForSeconds(time);
        StartCollectBlessing(mBlessing);
    }

    private System.Action<Object, bool> CollectBlessCallback(long blessing)
    {
        System.Action<Object, bool> cb = delegate (Object obj, bool ret)
        {
            if (ret)
            {
                StartCoroutine(PlayBlessCollectionAnimation(obj, blessing));
            }
        };
        return cb;
    }

    /// <summary>
    /// Can be called directly to skip the delay; the blessing value travels through the callback
    /// closure.
    /// </summary>
    public void StartCollectBlessing(long blessing)
    {
        AssetManager.Instance.LoadAsync(blessPrefab, CollectBlessCallback(blessing), null);
    }

    /// <summary>
    /// Blessing run: the label text comes from a localized string whose parameter "0" is the
    /// blessing value, placed at blessRoot. After spread plus hold, a child Animator plays "fold";
    /// after flyTime the clone is destroyed and no action is raised.
    /// </summary>
    private IEnumerator PlayBlessCollectionAnimation(Object obj, long blessing)
    {
        GameObject go = Utils.DuplicateGOB(obj as GameObject, this.transform.parent);
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("0", blessing.ToString());
        go.GetComponentInChildren<UILabel>().text = I2.Loc.ScriptLocalization.GetWithPara("sanctum_blessing_value_add_status", para, true);
        go.transform.localPosition = RewardsCollectionAnimator.Instance.blessRoot.transform.localPosition;
        yield return new WaitForSeconds(RewardsCollectionAnimator.Instance.spreadTime + RewardsCollectionAnimator.Instance.holdTime);
        Hashtable param = iTween.Hash("position", RewardsCollectionAnimator.Instance.blessEnd.localPosition,
               "time", RewardsCollectionAnimator.Instance.flyTime,
               "easetype", iTween.EaseType.linear,
               "islocal", true);
        go.GetComponentInChildren<Animator>().Play("fold");
        yield return new WaitForSeconds(RewardsCollectionAnimator.Instance.flyTime);

        go.transform.parent = null;
        Destroy(go);
    }

    public IEnumerator BeginCollectPower(float time)
    {
        yield return new WaitForSeconds(time);
        AssetManager.Instance.LoadAsync(powerPrefab, CollectPowerCallback(), null);
    }

    private System.Action<Object, bool> CollectPowerCallback()
    {
        System.Action<Object, bool> cb = delegate (Object obj, bool ret)
        {
            if (ret)
            {
                StartCoroutine(PlayPowerCollectionAnimation(obj, mPower));
            }
        };

        return cb;
    }

    /// <summary>
    /// Power run: "+" is added only for positive values, so 30 shows "+30", -5 shows "-5" and 0
    /// shows "0". The label then moves through the same timeline as XP, using the fx_power_fly
    /// effect.
    /// </summary>
    private IEnumerator PlayPowerCollectionAnimation(Object obj, int power)
    {
        GameObject go = Utils.DuplicateGOB(obj as GameObject, this.transform.parent);
        go.GetComponentInChildren<UILabel>().text = ((power > 0) ? "+" : string.Empty) + power.ToString();
        go.transform.localPosition = RewardsCollectionAnimator.Instance.powerRoot.transform.localPosition;
        yield return new WaitForSeconds(RewardsCollectionAnimator.Instance.spreadTime + RewardsCollectionAnimator.Instance.holdTime);
        Hashtable param = iTween.Hash("position", RewardsCollectionAnimator.Instance.powerEnd.localPosition,
               "time", RewardsCollectionAnimator.Instance.flyTime,
               "easetype", iTween.EaseType.linear,
               "islocal", true);
        go.GetComponent<Animator>().Play("fold");

        long flySfx = VfxManager.Instance.CreateAndPlay("Prefab/VFX/fx_power_fly", this.transform);
        IVfx vfx = VfxManager.Instance.Get(flySfx);
        vfx.gameObject.transform.localPosition = go.transform.localPosition;
        iTween.MoveTo(vfx.gameObject, param);

        yield return new WaitForSeconds(RewardsCollectionAnimator.Instance.flyTime);

        go.transform.parent = null;
        Destroy(go);

        iTween it = vfx.gameObject.GetComponent<iTween>();
        if ((null != it))
        {
            UnityEngine.Object.Destroy(it);
        }

        VfxManager.Instance.Delete(flySfx);

        // Instead of spawning a landing effect, the power run plays the hero mini dialog's
        // animation before raising onPowerCollectFinished.
        UI.UIManager.inst.publicHUD.heroMiniDlg.PlayAnimation();

        if (onPowerCollectFinished != null)
            onPowerCollectFinished();
    }

    /// <summary>
    /// Resource run: same spread, hold and fold pattern as the item runs, but with its own
    /// positions, clones and end point.
    /// </summary>
    public IEnumerator BeginCollectRes(float time)
    {
        yield return new WaitForSeconds(time);
        AssetManager.Instance.LoadAsync(resPrefab, CollectResCallback(), null);
    }

    private System.Action<Object, bool> CollectResCallback()
    {
        System.Action<Object,bool> cb = delegate (Object obj, bool ret)
        {
            if (ret)
            {
                CalculateRessPosition();
                StartCoroutine(PlayResCollectionAnimation(obj));
            }
        };
        return cb;
    }

    /// <summary>
    /// Arranges resource targets around resRoot using resGapX and resGapY, sized by Ress.Count.
    /// </summary>
    private void CalculateRessPosition()
    {
        Utils.ArrangePositionMode2(RewardsCollectionAnimator.Instance.resRoot.transform.localPosition,
            Ress.Count, RewardsCollectionAnimator.Instance.resGapX, RewardsCollectionAnimator.Instance.resGapY,
            ref ressPos, RewardsCollectionAnimator.Instance.maxnuminoneline);
    }

    /// <summary>
    /// Plays the Resource collection animation.
    /// </summary>
    /// <returns>The resource collection animation.</returns>
    /// <param name="obj">Object.</param>
    private IEnumerator PlayResCollectionAnimation(Object obj)
    {
        // Each clone takes its data from ResRewardsInfo and spreads to ressPos[i] over spreadTime.
        for (var i = 0; i < Ress.Count; i++)
        {
            GameObject go = Utils.DuplicateGOB(obj as GameObject, this.transform.parent);
            go.GetComponent<ResRewardsInfo>().SeedData(Ress[i]);
            go.GetComponent<Animator>().Play("spread");
            ressGO.Add(go);

            Hashtable param = iTween.Hash("position", ressPos[i],
                "time", RewardsCollectionAnimator.Instance.spreadTime,
                "easetype", iTween.EaseType.linear,
                "islocal", true);

            iTween.MoveTo(go, param);
        }

        yield return new WaitForSeconds(RewardsCollectionAnimator.Instance.spreadTime + RewardsCollectionAnimator.Instance.holdTime);

        //when finish drawing items, get back
        for (var i = 0; i < Ress.Count; i++)
        {
            Hashtable param = iTween.Hash("position", RewardsCollectionAnimator.Instance.resEnd.localPosition,
                "time", RewardsCollectionAnimator.Instance.foldTime,
                "easetype", iTween.EaseType.easeInBack,
                "islocal", true);

            // As in the other list runs, only clone 0 triggers cleanup; an empty Ress list means
            // onResCollectFinished is never raised.
            if (i == 0)
            {
                param.Add("oncomplete", "OnResCollectComplete");
                param.Add("oncompletetarget", this.gameObject);
            }

            iTween.MoveTo(ressGO[i], param);
            ressGO[i].GetComponent<Animator>().Play("fold");
        }
    }

    /// <summary>
    /// Private, but still reached because iTween calls the oncomplete handler by name. It destroys
    /// the resource clones, then clears and nulls Ress before raising onResCollectFinished.
    /// </summary>
    private void OnResCollectComplete()
    {
        foreach (GameObject go in ressGO)
        {
            go.transform.parent = null;
            Destroy(go);
        }

        ressGO.Clear();
        Ress.Clear();
        Ress = null;
        ressPos.Clear();

        if (onResCollectFinished != null)
            onResCollectFinished();
    }
}
