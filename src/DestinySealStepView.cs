/*
 * Drives a ten-slot step board for the destiny seal. Init clones the reward item template into
 * slots 1 to 9 and subscribes to two manager events, and Dispose destroys those clones and
 * unsubscribes, so SetData, PlayStartAnim and the callbacks need Init to have run first. SetData
 * switches the board between two modes. In the selection mode the slots mirror the manager's
 * selected reward list. In the magic mode the actor is placed on the current step and the slots
 * show the reward step list. When the manager enters ActorMoving, the actor advances; each step it
 * lands on reveals that slot's reward, and the end of the move puts the manager back to Ready.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//======================================================================
// class
public class DestinySealStepView : MonoBehaviour
{
    /// <summary>
    /// Must hold exactly 10 transforms. Index 0 never gets a reward item because every loop starts
    /// at 1, while slots 1 to 9 each hold one cloned item. The whole array is also handed to the
    /// actor.
    /// </summary>
    public Transform[] stepTransList;
    /// <summary>
    /// Local position that every slot tweens toward in PlayStartAnim before tweening back.
    /// </summary>
    public Vector3 animCenterPos = new Vector3(-480, 0, 0); 
    public UIButton buttonRewardRecord;
    public UILabel labelTip;
    public DestinySealStepActor actor;
    public DestinySealStepRewardItem itemTemplate;

    private DestinySealManager.State state;

    //======================================================================
    // method
    public void Init()
    {
        // 初始化
        if (stepTransList.Length != 10)
        {
            // This only logs and does not stop. The loops below still index up to 9, so a shorter
            // array throws when the loops run.
            Debug.LogError("itemIconList wrong size");
        }

        // 实例化icon
        for (int i = 1; i < 10; ++i)
        {
            // Each slot gets one clone, which later code finds again with GetComponentInChildren
            // on the slot transform.
            GameObject go = GameObject.Instantiate(itemTemplate.gameObject);
            DestinySealStepRewardItem item = go.GetComponent<DestinySealStepRewardItem>();
            item.transform.SetParent(stepTransList[i]);
            item.transform.localPosition = Vector3.zero;
            item.transform.localScale = Vector3.one;
            // The clone is activated explicitly, so it shows even though the template is hidden
            // right after.
            item.gameObject.SetActive(true);
        }
        itemTemplate.gameObject.SetActive(false);

        // 事件
		DestinySealManager.Instance.OnSelectedRewardChanged += OnSelectedRewardChanged;
        // These subscriptions are removed in Dispose. Calling Init twice without a Dispose between
        // them adds each handler twice.
        DestinySealManager.Instance.OnMagicStateChanged += OnMagicStateChanged;

        // Assigning onClick replaces any handler already on the button instead of adding to it.
        UIEventListener.Get(buttonRewardRecord.gameObject).onClick = OnButtonRewardRecordClick;
    }

    public void Dispose()
    {
        for (int i = 1; i < 10; ++i)
        {
            Transform trans = stepTransList[i];
            DestinySealStepRewardItem item = trans.GetComponentInChildren<DestinySealStepRewardItem>();
            if (item != null)
            {
                GameObject.Destroy(item.gameObject);
            }
        }
        DestinySealManager.Instance.OnSelectedRewardChanged -= OnSelectedRewardChanged;
        DestinySealManager.Instance.OnMagicStateChanged -= OnMagicStateChanged;

        UIEventListener.Get(buttonRewardRecord.gameObject).onClick = null;
    }

    public void SetData(DestinySealManager.State state)
    {
        this.state = state;

        // Selection mode hides the record button and the actor, then fills the slots from the
        // manager's selected list.
        if (state == DestinySealManager.State.Selection)      // 选择奖励状态
        {
            labelTip.text = Utils.XLAT("tavern_destiny_rewards_placed_description");
            Utils.SetActive(buttonRewardRecord.gameObject, false);
            Utils.SetActive(actor.gameObject, false);
            OnSelectedRewardChanged();
        }
        else if (state == DestinySealManager.State.Magic)   // 魔法状态
        {
            labelTip.text = Utils.XLAT("tavern_destiny_seal_chance_description");
            Utils.SetActive(buttonRewardRecord.gameObject, true);
            Utils.SetActive(actor.gameObject, true);

            // The actor gets the slot transforms and the current step before its callbacks are
            // wired and it is placed on that step.
            int step = (int)DestinySealManager.Instance.GetCurrentStep();
            actor.Init(stepTransList, step);
            actor.CallbackStep = OnActorStepComplete;
            actor.CallbackComplete = OnActorMoveComplete;
            actor.SetPosition(step);

            // Element k of this list belongs to slot k+1.
            List<long> rewardIDList = DestinySealManager.Instance.Data.RewardStepList;
            UpdateRewards(rewardIDList);
        }
    }

    // 播放动画，动画结束后回调
    public void PlayStartAnim(float duration, Action complete)
    {
        // Each slot is tweened on its own, so complete runs once per slot that finishes, which can
        // be up to nine times rather than once. Each slot must already hold an item from Init.
        for (int i = 1; i < 10; ++i)
        {
            Transform trans = stepTransList[i];
            var item = trans.GetComponentInChildren<DestinySealStepRewardItem>();
            item.Hide();
            var tween = TweenPosition.Begin(trans.gameObject, duration, animCenterPos);
            tween.SetOnFinished(() =>
            {
                // The second SetOnFinished replaces the first handler. The end of the reverse
                // tween therefore calls complete instead of reversing again.
                tween.PlayReverse();
                tween.SetOnFinished(() =>
                {
                    if (complete != null)
                        complete();
                });
            });
        }
    }

    //======================================================================
    // callback
    private void OnSelectedRewardChanged()
    {
        var idList = DestinySealManager.Instance.SelectedRewardIDList;
        // UpdateRewards receives a new list built from the manager's selected IDs.
        UpdateRewards(new List<long>(idList));
    }

    private void OnMagicStateChanged(DestinySealManager.PlayState state, DestinySealManager.PlayStateParam param)
    {
        // Every play state other than ActorMoving is ignored.
        if (state != DestinySealManager.PlayState.ActorMoving)
            return;

        UpdateActor();
    }

    private void OnButtonRewardRecordClick(GameObject go)
    {
        UI.UIManager.inst.OpenPopup("Activity/DestinySeal/DestinySealRewardStepPopup", null);
    }

    private void OnActorStepComplete(int step)
    {
        List<long> rewardIDList = DestinySealManager.Instance.Data.RewardStepList;
        // Steps outside 1 to Count are skipped. For example, step 3 with a five-entry list shows
        // rewardIDList[2] in slot 3, while step 0 does nothing.
        if (1<=step && step<=rewardIDList.Count)
        {
            DestinySealStepRewardItem item = stepTransList[step].GetComponentInChildren<DestinySealStepRewardItem>();
            long rewardID = rewardIDList[step - 1];
            item.ShowStepEffect();
            // The step effect plays first, and the reward icon appears 0.4 seconds later.
            Utils.ExecuteInSecs(0.4f, ()=>
                {
                    item.Show(rewardID);
                });
        }
    }

    private void OnActorMoveComplete()
    {
        // Once the actor finishes moving, the manager returns to Ready with a null parameter after
        // a 0.4 second delay.
        Utils.ExecuteInSecs(0.4f,()=>
 			{
                DestinySealManager.Instance.SetMagicState(DestinySealManager.PlayState.Ready, null);
            }
        );
    }

    //======================================================================
    // private method
    private void UpdateRewards(List<long> rewardIDList)
    {
        // Slot n shows rewardIDList[n-1] if that entry exists and is not 0; otherwise the slot is
        // hidden. For example, [7,0,9,5] shows slots 1, 3 and 4 and hides slot 2 and slots 5 to 9.
        for (int step = 1; step < 10; ++step)
        {
            Transform trans = stepTransList[step];
            DestinySealStepRewardItem item = trans.GetComponentInChildren<DestinySealStepRewardItem>();
            if (item != null)
            {
                // step  1-9
                // idx   0-8
                if ((step-1)<rewardIDList.Count)
                {
                    long rewardID = rewardIDList[step - 1];
                    if (rewardID!=0)
                    {
                        item.Show(rewardID);
                    }
                    else
                    {
                        item.Hide();
                    }
                }
                else
                {
                    item.Hide();
                }
            }
        }
    }

    /// <summary>
    /// With instant set, the actor jumps to the manager's current step. Otherwise it walks forward
    /// by the manager's DeltaStep.
    /// </summary>
    private void UpdateActor(bool instant = false)
    {
        if (instant)
        {
            int step = (int)DestinySealManager.Instance.GetCurrentStep();
            actor.MoveInstant(step);
        }
        else
        {
            int deltaStep = DestinySealManager.Instance.Data.DeltaStep;
            actor.MoveForward(deltaStep);
        }
    }
}
