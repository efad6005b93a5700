/*
 * Runs the card board of the lottery dialog. OnShow fills in the title, background, free badge,
 * special reward slot and spend-item count, builds one pooled card per entry of
 * LotteryPrevItemDict and subscribes to item data changes. Cards report touches, picks and tip
 * requests back here. A pick stores the reward, plays the sound and the collect animation, and
 * runs the special props effect when props were won. Once the round is finished, a confirm popup
 * opens after a delay, and its buttons restart the lottery. OnHide removes the subscriptions and
 * returns the cards to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class LotteryDiyPlayDlg : Dialog
{
    /// <summary>
    /// The wait before the special effect starts; it is also added to the delay of the finish popup
    /// after a special win.
    /// </summary>
    private const float SPECIAL_ANIM_SHOW_DELAY_TIME = 0.1f;
    private const string SPECIAL_MARK_ANIMATION = "fx_SurpriseItem_ain";
    private const string SPECIAL_MARK_RESET_ANIMATION = "fx_SurpriseItem_reset";

    public UILabel panelTitle;
    public GameObject freeBadgeNode;
    public UITexture panelBkgFrame;
    public UITexture panelNpcTexture;

    public GameObject itemTipsNode;
    public UILabel itemName;
    public UILabel itemDetail;

    public GameObject specialPropsHitEffect;
    /// <summary>
    /// May be left unassigned; every use of the component checks it for null first.
    /// </summary>
    public Animation specialPropsAnim;
    public GameObject specialQuestionMarkNode;
    public UITexture rewardPropsTexture;
    public UILabel rewardPropsCountText;

    public UITexture currentPropsTexture;
    public UILabel currentPropsCountText;

    public UIScrollView scrollView;
    public UITable table;
    public GameObject itemPrefab;
    public GameObject itemRoot;

    /// <summary>
    /// Cards keyed by their slot index from LotteryPrevItemDict, starting at 1.
    /// </summary>
    private Dictionary<int, LotteryDiyItemRendererEx> _itemDict = new Dictionary<int, LotteryDiyItemRendererEx>();
    private GameObjectPool _itemPool = new GameObjectPool();

    /// <summary>
    /// The last pick's reward item, its count and the props won; all three are 0 until a card is
    /// picked and again after ClearData.
    /// </summary>
    private long _rewardItemId = 0;
    private long _rewardItemCount = 0;
    private long _rewardPropsCount = 0;
    /// <summary>
    /// While false, card touches are ignored; ShowSpecialPropsEffect sets it false on start and
    /// true when the effect ends, after the animation clip has played if there is one.
    /// </summary>
    private bool _specialShowFinished = true;

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        // The pool must be set up before ShowLotteryContent takes cards from it.
        _itemPool.Initialize(itemPrefab, itemRoot);

        AddEventHandler();

        // ResetSpecialAnim rewinds the mark clip, starts the reset clip and stops the hit
        // particles; StopSpecialAnim then stops every clip on the component.
        ResetSpecialAnim();
        StopSpecialAnim();

        ShowMainContent();
        // The reward fields are 0 here, so ShowSpecial shows the question mark and hides the
        // reward icon and count.
        ShowSpecial();
        ShowProps();
        ShowLotteryContent();
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);

        ResetSpecialAnim();
        HideTips();
        RemoveEventHandler();
        // Runs after the handlers are removed; it unhooks the cards, pools them and resets the
        // pick state.
        ClearData();
    }

    public void OnRewardHistoryBtnPressed()
    {
        UIManager.inst.OpenPopup("LotteryDiy/LotteryDiyHistoryPopup", null);
    }

    public void OnFreeRewardBtnPressed()
    {
        // The popup opens only after the server request succeeds; ShowMainContent is handed to it
        // so the free badge is redrawn once the reward is claimed.
        LotteryDiyPayload.Instance.RequestServerData((bool ret, object data) =>
        {
            if (ret)
                UIManager.inst.OpenPopup("LotteryDiy/LotteryDiyFreeRewardPopup",
                    new LotteryDiyFreeRewardPopup.Parameter { freeClaimedHandler = ShowMainContent });
        });
    }

    public void OnSpecialFramePressed()
    {
        UIManager.inst.toast.Show(Utils.XLAT("toast_event_lucky_draw_auto_start"), null, 3f, true);
    }

    private void ShowMainContent()
    {
        panelTitle.text = Utils.XLAT(LotteryDiyPayload.Instance.LotteryData.Title);

        BuilderFactory.Instance.HandyBuild(panelBkgFrame, "Texture/STATIC_TEXTURE/bg_diy_lottery", null, false, true, string.Empty);
        BuilderFactory.Instance.HandyBuild(panelNpcTexture, "Texture/STATIC_TEXTURE/tutorial_npc_04", null, false, true, string.Empty);

        NGUITools.SetActive(freeBadgeNode, LotteryDiyPayload.Instance.LotteryData.HasFreeReward);
    }

    private void ShowProps()
    {
        // Passing the spend item id reuses the change handler to draw the owned count and update
        // every card's props tips.
        OnItemDataChanged(LotteryDiyPayload.Instance.LotteryData.SpendItem);

        var itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(LotteryDiyPayload.Instance.LotteryData.SpendItem);
        if (itemStaticInfo != null)
            BuilderFactory.Instance.HandyBuild(currentPropsTexture, itemStaticInfo.ImagePath, null, true, false, string.Empty);
    }

    // Item data changed handler
    private void OnItemDataChanged(long itemId)
    {
        if (itemId == LotteryDiyPayload.Instance.LotteryData.SpendItem)
        {
            ShowRemainProps();
            CheckEachLotteryCard();
        }
    }

    // show props of player has
    private void ShowRemainProps()
    {
        currentPropsCountText.text = Utils.FormatThousands(LotteryDiyPayload.Instance.LotteryData.SpendItemCount.ToString());
    }

    // show lottery content
    private void ShowLotteryContent()
    {
        ClearData();
        // Runs while _itemDict is empty after ClearData, so no card is updated here; the cards
        // built below are given props tips once they are all added.
        CheckEachLotteryCard();

        var itemContentData = LotteryDiyPayload.Instance.LotteryData.LotteryPrevItemDict;

        if (itemContentData != null)
        {
            //Refresh items
            for (var index = 1; index <= itemContentData.Count; index++)
            {
                // Only keys 1 to Count are visited, so a gap drops later entries: keys 1, 2 and 4
                // give Count 3, and card 4 is never built.
                if (itemContentData.ContainsKey(index))
                {
                    // Every card is created for the right-hand area.
                    var itemRenderer = CreateItemRenderer(itemContentData[index], LotteryDiyPayload.LotteryArea.RIGHT, index);

                    _itemDict.Add(index, itemRenderer);
                }
            }
        }

        CheckEachLotteryCard();

        Reposition();
    }

    // Show the item description to the top left of the item.
    private void OnItemTipsDisplay(LotteryDiyBaseData.RewardData rewardData, LotteryDiyPayload.LotteryArea lotteryArea, Vector3 itemPosition)
    {
        if (rewardData == null)
            return;

        // Stopping the pending hide gives each new tip the full 3.5 seconds: a tip at 0 s followed
        // by another at 2 s hides at 5.5 s. Both calls use the method name, which stopping by name
        // requires.
        StopCoroutine("HideItemTips");

        UpdateItemTipsPosition(lotteryArea, itemPosition);

        var itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(rewardData.itemId);
        // An unknown item leaves the tip node as it was, but the hide timer is still restarted.
        if (itemStaticInfo != null)
        {
            itemName.text = itemStaticInfo.LocName;
            itemDetail.text = itemStaticInfo.LocDescription;

            NGUITools.SetActive(itemTipsNode, true);
        }

        StartCoroutine("HideItemTips");
    }

    private void UpdateItemTipsPosition(LotteryDiyPayload.LotteryArea lotteryArea, Vector3 itemPosition)
    {
        // The offset is the same for every area: a card at (100, -50) gets its tip at (-320, 450).
        float deltaX = -420;
        float deltaY = 500;

        itemTipsNode.transform.localPosition = new Vector3(itemPosition.x + deltaX, itemPosition.y + deltaY, itemPosition.z);
    }

    private IEnumerator HideItemTips()
    {
        yield return new WaitForSeconds(3.5f);

        NGUITools.SetActive(itemTipsNode, false);
    }

    private void HideTips()
    {
        NGUITools.SetActive(itemTipsNode, false);
    }

    // Card is picked
    private void OnLotteryCardPicked(long rewardItemId, long rewardItemCount, long rewardPropsCount)
    {
        _rewardItemId = rewardItemId;
        _rewardItemCount = rewardItemCount;
        _rewardPropsCount = rewardPropsCount;

        // The reward fields must be stored first, because ShowRewardReceivedEffect and ShowSpecial
        // read them.
        PlayPickedSound();

        ShowRewardReceivedEffect();

        ShowSpecial();

        CheckEachLotteryCard();

        // Any props count above 0 counts as a special win, which lengthens the wait before the
        // finish popup.
        CheckLotteryPickFinished(_rewardPropsCount > 0);
    }

    // Card is touched
    private void OnLotterCardTouched()
    {
        HideTips();

        // Touches are dropped while the special effect plays. Otherwise a touch counts as an empty
        // pick, which resets the special slot to the question mark and can still open the finish
        // popup.
        if (_specialShowFinished)
        {
            OnLotteryCardPicked(0, 0, 0);
        }
    }

    // check each lottery card state
    private void CheckEachLotteryCard()
    {
        var propsCountRequired = LotteryDiyPayload.Instance.NeedPropsCount2Play;

        if (_itemDict != null)
        {
            foreach (var item in _itemDict.Values)
            {
                // Each card is passed the props count that one play needs.
                item.UpdatePropsTips(propsCountRequired);
            }
        }
    }

    private void CheckLotteryPickFinished(bool isSpecialWin)
    {
        if (LotteryDiyPayload.Instance.LotteryData.IsPrevLotteryFinished)
        {
            if (isSpecialWin)
            {
                float length = 0;
                if (specialPropsAnim != null)
                    length = specialPropsAnim.clip.length;

                // The clip length is floored at 2.5 s and the 0.1 s start delay is added: a 1.2 s
                // clip gives 2.6 s, a 3 s clip gives 3.1 s, and no animation gives 2.6 s, the same
                // as the plain case.
                length = (length < 2.5f) ? 2.5f : length;
                StartCoroutine(ConfirmFinished(SPECIAL_ANIM_SHOW_DELAY_TIME + length));
            }
            else
            {
                StartCoroutine(ConfirmFinished(2.6f));
            }
        }
    }

    private IEnumerator ConfirmFinished(float delay)
    {
        yield return new WaitForSeconds(delay);

        string title = Utils.XLAT("event_lucky_draw_completed_title");
        string content = Utils.XLAT("event_lucky_draw_completed_description");
        string confirm = Utils.XLAT("event_lucky_draw_try_again_button");

        // Both buttons call PickLottery, so closing the popup also starts another round.
        UIManager.inst.OpenPopup("LotteryDiy/LotteryDiyConfirmPopup", new LotteryDiyConfirmPopup.Parameter
        {
            title = title,
            content = content,
            buttonText = confirm,
            onOkayButtonPressed = PickLottery,
            onCloseButtonPressed = PickLottery
        });
    }

    private void PickLottery()
    {
        // The flag is set before the dialogs close and the first lottery scene is shown again.
        LotteryDiyPayload.Instance.IsOneMoreTime = true;
        UIManager.inst.CloseAllPopup(null);
        UIManager.inst.CloseDlg(null);
        LotteryDiyPayload.Instance.ShowFirstLotteryScene();
    }

    private void PlayPickedSound()
    {
        AudioManager.Instance.StopAndPlaySound("sfx_city_casino_turn");
    }

    #region Special
    private void ShowSpecial()
    {
        // Started by name so that the else branch and later calls can stop it by name.
        if (_rewardPropsCount > 0)
            StartCoroutine("ShowSpecialPropsEffect");
        else
        {
            StopCoroutine("ShowSpecialPropsEffect");
            ResetSpecialAnim();

            NGUITools.SetActive(specialQuestionMarkNode, true);
            NGUITools.SetActive(rewardPropsTexture.gameObject, false);
            // The count label's parent is toggled, so everything under that parent shows or hides
            // with it.
            NGUITools.SetActive(rewardPropsCountText.transform.parent.gameObject, false);
        }
    }

    private void StopSpecialAnim()
    {
        if (specialPropsAnim != null)
            specialPropsAnim.Stop();
    }

    private void ResetSpecialAnim()
    {
        if (specialPropsAnim != null)
        {
            // The mark clip is rewound only if the component has it; the reset clip plays whenever
            // the component exists.
            if (specialPropsAnim[SPECIAL_MARK_ANIMATION] != null)
            {
                specialPropsAnim.Stop();
                specialPropsAnim[SPECIAL_MARK_ANIMATION].time = 0.0f;
            }

            specialPropsAnim.Play(SPECIAL_MARK_RESET_ANIMATION);
        }

        CasinoFunHelper.Instance.StopParticles(specialPropsHitEffect);
    }

    private IEnumerator ShowSpecialPropsEffect()
    {
        yield return new WaitForSeconds(SPECIAL_ANIM_SHOW_DELAY_TIME);

        // Touches stay blocked for the whole reveal, both on this dialog and on every card.
        NotifySpecialFinished(false);

        // Play Anim
        if (specialPropsAnim != null)
        {
            NGUITools.SetActive(specialQuestionMarkNode, true);
            specialPropsAnim.Play(SPECIAL_MARK_ANIMATION);
        }

        // Play Particles
        CasinoFunHelper.Instance.PlayParticles(specialPropsHitEffect);

        var itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(LotteryDiyPayload.Instance.LotteryData.SpendItem);

        // Without item info the reveal is skipped, but touches are still unblocked at the end.
        if (itemStaticInfo != null)
        {
            BuilderFactory.Instance.HandyBuild(rewardPropsTexture, itemStaticInfo.ImagePath, null, true, false, string.Empty);
            rewardPropsCountText.text = _rewardPropsCount.ToString();

            if (specialPropsAnim != null)
            {
                // The reward stays hidden under the question mark until the mark clip has run its
                // full length.
                yield return new WaitForSeconds(specialPropsAnim.clip.length);

                ResetSpecialAnim();
            }

            NGUITools.SetActive(specialQuestionMarkNode, false);
            NGUITools.SetActive(rewardPropsTexture.gameObject, true);
            NGUITools.SetActive(rewardPropsCountText.transform.parent.gameObject, true);
        }

        NotifySpecialFinished(true);
    }

    private void NotifySpecialFinished(bool specialShowFinished)
    {
        _specialShowFinished = specialShowFinished;

        if (_itemDict != null)
        {
            foreach (var item in _itemDict.Values)
            {
                item.SpecialShowFinished = specialShowFinished;
            }
        }
    }
    #endregion

    #region Effect
    private void ShowRewardReceivedEffect()
    {
        // A touch-only pick passes 0 here, so nothing is animated.
        if (_rewardItemCount <= 0) return;

        // The collector's list is cleared first so that it holds only this reward; an unknown item
        // still calls CollectItems with an empty list.
        RewardsCollectionAnimator.Instance.Clear();

        var item = ConfigManager.inst.DB_Items.GetItem(_rewardItemId);

        if (item != null)
        {
            var reward = new ItemRewardInfo.Data();
            reward.icon = item.ImagePath;
            reward.count = _rewardItemCount;
            RewardsCollectionAnimator.Instance.items.Add(reward);
        }

        RewardsCollectionAnimator.Instance.CollectItems(false);
    }
    #endregion

    #region ScrollView
    private void ClearData()
    {
        foreach (KeyValuePair<int, LotteryDiyItemRendererEx> item in _itemDict)
        {
            // Handlers are removed before pooling because CreateItemRenderer adds them again with
            // +=; a reused card that kept them would call each handler twice.
            item.Value.onLotteryCardTouched -= OnLotterCardTouched;
            item.Value.onLotteryCardPicked -= OnLotteryCardPicked;
            item.Value.onItemTipsDisplay -= OnItemTipsDisplay;

            GameObject go = item.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }

        _itemDict.Clear();
        _itemPool.Clear();

        _rewardItemId = 0;
        _rewardItemCount = 0;
        _rewardPropsCount = 0;
        // Resetting to true lets touches through on the next showing.
        _specialShowFinished = true;
    }

    private void Reposition()
    {
        table.repositionNow = true;
        table.Reposition();
        scrollView.ResetPosition();
        // Turning the scroll view object off and on re-runs its components' OnDisable and OnEnable
        // after the table is laid out.
        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
    }

    private LotteryDiyItemRendererEx CreateItemRenderer(LotteryDiyBaseData.RewardData rewardData, LotteryDiyPayload.LotteryArea lotteryArea, int index = -1)
    {
        // Cards are parented to the table so that Reposition lays them out.
        var itemObj = _itemPool.AddChild(table.gameObject);
        itemObj.SetActive(true);

        var item = itemObj.GetComponent<LotteryDiyItemRendererEx>();
        item.SetData(rewardData, lotteryArea, index, false);
        item.onLotteryCardTouched += OnLotterCardTouched;
        item.onLotteryCardPicked += OnLotteryCardPicked;
        item.onItemTipsDisplay += OnItemTipsDisplay;
        return item;
    }
    #endregion

    #region Event Handler & Callback
    private void AddEventHandler()
    {
        // Removed again in RemoveEventHandler from OnHide, so the two calls must stay matched.
        DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;
    }

    private void RemoveEventHandler()
    {
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
    }
    #endregion

}
