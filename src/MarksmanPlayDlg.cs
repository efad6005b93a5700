/*
 * Runs the dialog for a shooting round: a props counter with an expiry countdown, a grid of reward
 * renderers, and buttons to shoot all at once, reset or end the round, or restart after the round.
 * Every view is rebuilt from MarksmanPayload.Instance.TempMarksmanData. OnShow subscribes to item,
 * user and per-second events, and OnHide removes them and returns the renderers to the pool, so
 * the two calls must stay paired. A single shot comes back from a renderer through
 * OnMarkFrameClicked. A volley compares the server reply with local data before overwriting it,
 * then animates only the newly opened rewards.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UI;
using DB;
using I2.Loc;

public class MarksmanPlayDlg : Dialog
{
    public UITexture npcTexture;
    public UITexture propsTexture;
    public UILabel propsText;
    public UILabel propsValidTimeText;
    public UILabel finishedButtonText;
    public UILabel abandonNeedGoldText;
    public UIButton paidAbandonButton;
    public UIButton freeAbandonButton;
    public UIButton continuousShootingButton;
    public UIButton restartShootingButton;
    public GameObject itemPrefab;
    public Transform[] itemParents;
    private string _propsImagePath;
    /// <summary>
    /// Text colour captured in OnShow before UpdateAbandonUI can turn it red, so the colour can be
    /// restored once the player has enough gold.
    /// </summary>
    private Color _abandonButtonTextOriginColor;
    /// <summary>
    /// Reused every second by UpdatePropsUI to pass the countdown into the localized "expires"
    /// string under key "0".
    /// </summary>
    private Dictionary<string, string> _propsValidTimeParam = new Dictionary<string, string>();
    /// <summary>
    /// Renderers keyed by their position in RewardDataList when UpdateUI creates them, not by stay
    /// index.
    /// </summary>
    private Dictionary<int, MarksmanRewardItemRenderer> _itemDict = new Dictionary<int, MarksmanRewardItemRenderer>();
    private GameObjectPool _itemPool = new GameObjectPool();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // Must run before UpdateAbandonUI below, otherwise a red colour from a previous show could
        // be saved as the original.
        _abandonButtonTextOriginColor = abandonNeedGoldText.color;
        AddEventHandler();
        // Draws the props countdown at once instead of waiting up to a second for the first
        // oscillator tick.
        OnSecondEvent(0);
        UpdateNpcUI();
        UpdatePropsUI();
        UpdateAbandonUI();
        UpdateButtonUI();
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        RemoveEventHandler();
        // Unhooks each renderer's callback and returns its object to the pool, so a later OnShow
        // starts with an empty grid.
        ClearData();
    }

    public void OnPropsButtonClicked()
    {
        OperationTrace.TraceClickGetMoreButton(name);
        Utils.ShowIAPStore(null);
    }

    public void OnHelpButtonClicked()
    {
        MarksmanPayload.Instance.ShowMarksmanHelp();
    }

    public void OnGiveUpButtonClicked()
    {
        // Once the round is finished the reset needs no warning, so it refreshes directly and
        // returns to the pick scene.
        if (MarksmanPayload.Instance.TempMarksmanData.ShootDone)
        {
            MarksmanPayload.Instance.RefreshMarksmanRewards(-1,false, delegate (bool ret, object data)
            {
                if (ret)
                {
                    MarksmanPayload.Instance.ShowMarksmanPickScene();
                }
            });
        }
        else
        {
            // While shots remain, resetting goes through a one-button confirmation first, and the
            // pick scene opens only if the server refresh succeeds.
            string tittle = Utils.XLAT("tavern_lucky_archer_uppercase_reset");
            string description = Utils.XLAT("tavern_lucky_archer_give_up_description");
            string okString = ScriptLocalization.Get("id_uppercase_okay", true);
            UIManager.inst.ShowConfirmationBox(tittle, description, okString, null
                                       , ChooseConfirmationBox.ButtonState.OK_CENTER
                     , delegate () {
                         MarksmanPayload.Instance.RefreshMarksmanRewards(-1, false, delegate (bool ret, object data)
                         {
                             if (ret)
                             {
                                 MarksmanPayload.Instance.ShowMarksmanPickScene();
                             }
                         });
                     }, null, null);
        }
    }

    public void OnRecordButtonClicked()
    {
        MarksmanPayload.Instance.ShowRecordScene();
    }

    public void OnRestartPlayBatchClicked()
    {
        // After a successful refresh it stays in this dialog and rebuilds the buttons, the abandon
        // cost and the whole grid from the new data.
        MarksmanPayload.Instance.RefreshMarksmanRewards(-1, true, delegate (bool ret, object data)
        {
            if (ret)
            {
                UpdateButtonUI();
                UpdateAbandonUI();
                UpdateUI();
            }
        });
    }

    public void OnPlayBatchClicked()
    {
        // A volley needs enough props; otherwise it shows the shortage prompt and opens no
        // confirmation.
        if (!MarksmanPayload.Instance.IsPropsEnough)
        {
            MarksmanPayload.Instance.ShowPropsNotEnoughConfirm();
            return;
        }
        MessageBoxWith1Button.Parameter parameter = new MessageBoxWith1Button.Parameter();
        parameter.Title = Utils.XLAT("tavern_lucky_archer_volley_title");
        parameter.Content = Utils.XLAT("tavern_lucky_archer_volley_description");
        parameter.Okay = Utils.XLAT("id_uppercase_okay");
        parameter.OkayCallback = () =>
        {
            MarksmanPayload.Instance.OpenBatchMarksman(delegate (bool ret, object data) {
                if (ret)
                {
                    // The reply is decoded into a separate MarksmanData so it can be compared with
                    // the still unchanged TempMarksmanData.
                    MarksmanData originData = new MarksmanData();
                    originData.Decode(data as Hashtable);
                    List<MarksmanData.RewardData> newOpenedResult = new List<MarksmanData.RewardData>();
                    List<MarksmanData.RewardData> originRewardDataList = originData.RewardDataList;
                    List<MarksmanData.RewardData> playingRewardDataList = MarksmanPayload.Instance.TempMarksmanData.RewardDataList;
                    // Walks stay indices 1..Count and keeps rewards opened in the reply (step > 0)
                    // but still closed locally (step <= 0). Example: local steps [2,0,0] and reply
                    // steps [2,3,4] give stay indices 2 and 3.
                    for (int i = 1; i <= originRewardDataList.Count; i++)
                    {
                        var origin = originRewardDataList.Find(x => x.RewardStayIndex == i);
                        var playing = playingRewardDataList.Find(x => x.RewardStayIndex == i);
                        if (origin != null && playing != null && origin.RewardOpenedStep > 0 && playing.RewardOpenedStep <= 0)
                        {
                            newOpenedResult.Add(origin);
                        }
                    }
                    ShowBatchShotArrowAnim(newOpenedResult);
                    ShowBatchShotExplosion(newOpenedResult);
                    // Overwrites local data only after the comparison; doing it earlier would make
                    // both lists equal and no reward would count as newly opened.
                    MarksmanPayload.Instance.TempMarksmanData.Decode(data as Hashtable);
                    UpdateAfterBatchPlay();
                }
            });
        };
        UIManager.inst.OpenPopup("MessageBoxWith1Button", parameter);
    }

    private void UpdateAfterBatchPlay()
    {
        foreach (KeyValuePair<int, MarksmanRewardItemRenderer> item in _itemDict)
        {
            if (item.Value != null)
            {
                // Indexes RewardDataList by RewardStayIndex - 1, so reward n is expected at list
                // position n-1.
                item.Value.SetData(MarksmanPayload.Instance.TempMarksmanData.RewardDataList[item.Value.RewardStayIndex - 1], MarksmanData.RewardType.PLAY);
            }
        }
    }

    private void ShowBatchShotArrowAnim(List<MarksmanData.RewardData> rewardDataList)
    {
        if (rewardDataList == null || rewardDataList.Count <= 0)
        {
            return;
        }
        // One shot sound is played for the whole volley, not one per reward.
        AudioManager.Instance.StopAndPlaySound("sfx_city_lucky_archer_shot");
        for (int i = 0; i < rewardDataList.Count; i++)
        {
            // Looks up the renderer by RewardStayIndex - 1, which matches the list-position key
            // used in UpdateUI when reward n sits at position n-1.
            if (_itemDict.ContainsKey(rewardDataList[i].RewardStayIndex - 1))
            {
                // Passing true blanks each target's prop cost text while its arrow flies.
                _itemDict[rewardDataList[i].RewardStayIndex - 1].ShowShotArrowAnim(true);
            }
        }
    }

    private void ShowBatchShotExplosion(List<MarksmanData.RewardData> rewardDataList)
    {
        if (rewardDataList == null || rewardDataList.Count <= 0)
        {
            return;
        }
        // The one-second delay lets the arrow animation play before the explosion; the null check
        // uses Unity's destroyed-object equality and skips the work if the dialog was destroyed in
        // the meantime.
        Utils.ExecuteInSecs(1.0f, delegate () {
            if (null == this)
            {
                return;
            }
            RefreshAfterShot();
            AudioManager.Instance.StopAndPlaySound("sfx_city_daily_activity_reward");
            List<Item2RewardInfo.Data> items = new List<Item2RewardInfo.Data>();
            for (int i = 0; i < rewardDataList.Count; i++)
            {
                if (_itemDict.ContainsKey(rewardDataList[i].RewardStayIndex - 1))
                {
                    _itemDict[rewardDataList[i].RewardStayIndex - 1].ShowShotExplosion();
                }
                var item = new Item2RewardInfo.Data();
                item.itemid = rewardDataList[i].RewardId;
                item.count = rewardDataList[i].RewardCount;
                items.Add(item);
            }
            // All rewards of the volley are sent together into one collect effect.
            DicePayload.Instance.ShowCollectEffect(items);
        });
    }

    private void UpdateNpcUI()
    {
        Utils.SetPortrait(npcTexture, "Texture/STATIC_TEXTURE/tutorial_npc_05");
    }

    private void UpdatePropsUI()
    {
        // Prop count is shown with thousands separators.
        propsText.text = Utils.FormatThousands(MarksmanPayload.Instance.TempMarksmanData.PropsCount.ToString());
        _propsValidTimeParam.Clear();
        // Remaining time is the props expiry stamp minus server time; this runs every second
        // through OnSecondEvent, so the label counts down.
        _propsValidTimeParam.Add("0", Utils.FormatTime(MarksmanPayload.Instance.TempMarksmanData.PropsValidTime - NetServerTime.inst.ServerTimestamp, true, false, true));
        propsValidTimeText.text = ScriptLocalization.GetWithPara("tavern_lucky_archer_expires_num", _propsValidTimeParam, true);
        // The countdown row (the label's parent) is hidden when PropsValidTime is 0 or below.
        NGUITools.SetActive(propsValidTimeText.transform.parent.gameObject, MarksmanPayload.Instance.TempMarksmanData.PropsValidTime > 0);
        // The texture is reloaded only when the image path changes, so the per-second refresh does
        // not feed the same texture again.
        if (_propsImagePath != MarksmanPayload.Instance.TempMarksmanData.PropsImagePath)
        {
            _propsImagePath = MarksmanPayload.Instance.TempMarksmanData.PropsImagePath;
            MarksmanPayload.Instance.FeedMarksmanTexture(propsTexture, _propsImagePath);
        }
    }

    private void UpdateAbandonUI()
    {
        abandonNeedGoldText.text = Utils.FormatThousands(MarksmanPayload.Instance.RefreshNeedGold.ToString());
        // The cost stays visible but turns red when the player's gold is below RefreshNeedGold.
        if (PlayerData.inst.userData.currency.gold < MarksmanPayload.Instance.RefreshNeedGold)
        {
            abandonNeedGoldText.color = Color.red;
        }
        else
        {
            abandonNeedGoldText.color = _abandonButtonTextOriginColor;
        }
        // The two abandon buttons use opposite conditions, so exactly one is active: the free one
        // when refresh is free or the round is finished, otherwise the paid one.
        NGUITools.SetActive(paidAbandonButton.gameObject, !MarksmanPayload.Instance.IsRefreshFree && !MarksmanPayload.Instance.TempMarksmanData.ShootDone);
        NGUITools.SetActive(freeAbandonButton.gameObject, MarksmanPayload.Instance.IsRefreshFree|| MarksmanPayload.Instance.TempMarksmanData.ShootDone);
    }

    private void UpdateButtonUI()
    {
        // After the round the finish button reads "end", before it reads "reset"; the volley and
        // restart buttons also swap on ShootDone, so only one of them shows.
        if (MarksmanPayload.Instance.TempMarksmanData.ShootDone)
        {
            finishedButtonText.text = Utils.XLAT("tavern_lucky_archer_end_button");
        }
        else
        {
            finishedButtonText.text = Utils.XLAT("tavern_lucky_archer_uppercase_reset");
        }
        NGUITools.SetActive(continuousShootingButton.gameObject, !MarksmanPayload.Instance.TempMarksmanData.ShootDone);
        NGUITools.SetActive(restartShootingButton.gameObject, MarksmanPayload.Instance.TempMarksmanData.ShootDone);
    }

    private void UpdateUI()
    {
        // Clears the old renderers first so a rebuild never leaves duplicates in the grid or the
        // dictionary.
        ClearData();
        List<MarksmanData.RewardData> rewardDataList = MarksmanPayload.Instance.TempMarksmanData.RewardDataList;
        if (rewardDataList != null)
        {
            for (int i = 0; i < rewardDataList.Count; i++)
            {
                // Only stay indices 1..itemParents.Length get a renderer; a reward with index 0 or
                // past the last slot is silently skipped.
                if (rewardDataList[i].RewardStayIndex <= itemParents.Length && rewardDataList[i].RewardStayIndex > 0)
                {
                    var item = CreateItemRenderer(rewardDataList[i], MarksmanData.RewardType.PLAY, itemParents[rewardDataList[i].RewardStayIndex - 1]);
                    _itemDict.Add(i, item);
                }
            }
        }
    }

    private void ClearData()
    {
        foreach (KeyValuePair<int, MarksmanRewardItemRenderer> item in _itemDict)
        {
            // Unhooked before pooling so a reused renderer does not call this dialog twice.
            item.Value.onMarkFrameClicked -= OnMarkFrameClicked;
            var gameObject = item.Value.gameObject;
            gameObject.SetActive(false);
            _itemPool.Release(gameObject);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    private MarksmanRewardItemRenderer CreateItemRenderer(MarksmanData.RewardData rewardData, MarksmanData.RewardType rewardType, Transform parent)
    {
        // The pool is set up again with each renderer's own parent before AddChild places the new
        // object under that slot.
        _itemPool.Initialize(itemPrefab, parent.gameObject);
        var go = _itemPool.AddChild(parent.gameObject);
        go.SetActive(true);
        var itemRenderer = go.GetComponent<MarksmanRewardItemRenderer>();
        itemRenderer.SetData(rewardData, rewardType);
        itemRenderer.onMarkFrameClicked += OnMarkFrameClicked;
        return itemRenderer;
    }

    private void ShowCollectedEffect(int rewardStayIndex)
    {
        // Looks up by stay index in the current data, so the effect uses the reward data after the
        // server update.
        var rewardData = MarksmanPayload.Instance.TempMarksmanData.RewardDataList.Find(x => x.RewardStayIndex == rewardStayIndex);
        if (rewardData != null)
        {
            // The animator is cleared before adding, so it collects only this one reward.
            RewardsCollectionAnimator.Instance.Clear();
            var item = new Item2RewardInfo.Data();
            item.count = rewardData.RewardCount;
            item.itemid = rewardData.RewardId;
            RewardsCollectionAnimator.Instance.items2.Add(item);
            RewardsCollectionAnimator.Instance.CollectItems2(false);
        }
    }

    private void OnMarkFrameClicked(int rewardStayIndex)
    {
        // Renderers call this after their shot explosion; it refreshes every renderer's cost
        // display and the buttons, since one shot can end the round or change costs.
        RefreshAfterShot();
        // Non-positive values, such as the -1 sent from OnItemDataUpdated, refresh the view
        // without playing a collect effect.
        if (rewardStayIndex > 0)
        {
            ShowCollectedEffect(rewardStayIndex);
        }
    }

    private void RefreshAfterShot()
    {
        if (_itemDict != null)
        {
            // RefreshUI updates cost and icon only and leaves each renderer's opened or closed
            // look as its animation set it.
            var enumerator = _itemDict.Values.GetEnumerator();
            while(enumerator.MoveNext())
            {
                enumerator.Current.RefreshUI();
            }
        }
        UpdateButtonUI();
        UpdateAbandonUI();
    }

    private void OnItemDataUpdated(long itemId)
    {
        // Reacts only when the changed item is the props item, updating the counter and every
        // renderer's cost colour.
        if (itemId == MarksmanPayload.Instance.TempMarksmanData.PropsId)
        {
            UpdatePropsUI();
            OnMarkFrameClicked(-1);
        }
    }

    private void OnUserDataUpdated(long uid)
    {
        // Only the local player's user record can change the gold shown against the abandon cost.
        if (uid == PlayerData.inst.uid)
        {
            UpdateAbandonUI();
        }
    }

    private void OnSecondEvent(int time)
    {
        UpdatePropsUI();
    }

    private void AddEventHandler()
    {
        DBManager.inst.DB_Item.onDataUpdated += OnItemDataUpdated;
        DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdated;
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }

    private void RemoveEventHandler()
    {
        DBManager.inst.DB_Item.onDataUpdated -= OnItemDataUpdated;
        DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdated;
        // Unsubscribes from the oscillator only while it is still available.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEvent;
        }
    }
}
