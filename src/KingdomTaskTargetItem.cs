/*
 * One milestone marker on the task track: it shows its score requirement, a lock or unlock sprite,
 * a red dot, a completion tip and a selection effect. A static reference shared by all markers
 * makes sure only one marker's effect is lit at a time.
 */
using UnityEngine;

public class KingdomTaskTargetItem : MonoBehaviour
{
    /// <summary>
    /// Unity's null comparison treats a destroyed marker as null, so Select skips a stale reference
    /// left over after the track is rebuilt.
    /// </summary>
    static KingdomTaskTargetItem selectedItem;

    public UILabel LabelTip;
    public UIButton ButtonSprite;
    public UISprite SpriteLock;
    public UISprite SpriteUnlock;
    public UILabel LabelScore;
    public GameObject GoNotify;

    KingdomTaskRewardInfo rewardInfo;

    int phase;

    GameObject effect;

    bool hasNotify;

    bool hasCompleted;

    private void Awake()
    {
        // Each marker loads and instantiates its own effect, parents it under the button, puts it
        // on the SmallViewport layer and keeps it hidden until Select.
        GameObject prefab = AssetManager.Instance.HandyLoad("Prefab/VFX/fx_KingdomTaskDlg_icon_lock", null) as GameObject;
        effect = GameObject.Instantiate(prefab);
        effect.transform.parent = ButtonSprite.transform;
        effect.transform.localPosition = Vector3.zero;
        effect.transform.localScale = Vector3.one;
        Utils.SetLayer(effect, LayerMask.NameToLayer("SmallViewport"));
        Utils.SetActive(effect, false);
    }

    /// <summary>
    /// The effect is parented under this marker, but it is destroyed explicitly here together with
    /// the marker.
    /// </summary>
    private void OnDestroy()
    {
        GameObject.Destroy(effect);
        effect = null;
    }
    
    /// <summary>
    /// 设置数据
    /// </summary>
    public void SetData(KingdomTaskRewardInfo rewardInfo, int phase)
    {
        this.rewardInfo = rewardInfo;
        this.phase = phase;
        LabelScore.text = rewardInfo.kingdomScoreReq.ToString();
    }

    /// <summary>
    /// 提示红点
    /// </summary>
    public bool HasNotify
    {
        set
        {
            hasNotify = value;
            GoNotify.SetActive(value);
        }

        get { return hasNotify; }
    }

    /// <summary>
    /// 已完成
    /// </summary>
    public bool HasCompleted
    {
        set
        {
            hasCompleted = value;
            SpriteLock.gameObject.SetActive(!hasCompleted);
            SpriteUnlock.gameObject.SetActive(hasCompleted);
            // Points the button's tint at whichever sprite is currently visible.
            ButtonSprite.tweenTarget = hasCompleted ? SpriteUnlock.gameObject : SpriteLock.gameObject;
            // Uses phase, so SetData must run before this setter for the tip to show the right
            // phase.
            LabelTip.text = value ? Utils.XLAT("event_kingdom_task_goal_met_description", "0", phase.ToString()) : string.Empty;
        }
        get { return hasCompleted; }
    }

    /// <summary>
    /// 阶段
    /// </summary>
    public int Phase { get { return phase; } }

    /// <summary>
    /// 奖励数据
    /// </summary>
    public KingdomTaskRewardInfo RewardInfo { get { return rewardInfo; } }

    /// <summary>
    /// 选中
    /// </summary>
    public void Select()
    {
        // Switching off the previous marker's effect before lighting this one keeps one effect
        // lit; selecting the same marker again leaves it lit.
        if (selectedItem != null && selectedItem != this)
        {
            Utils.SetActive(selectedItem.effect, false);
        }

        selectedItem = this;
        Utils.SetActive(selectedItem.effect, true);
    }
}
