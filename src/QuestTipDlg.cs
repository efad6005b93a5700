/*
 * HUD tip for the current recommended quest: it shows the quest's name and a finished mark, and
 * clicking it either follows the quest's HUD link while in progress or claims it when complete.
 * Enabling subscribes to recommendation, quest data and claim events and refreshes; with no
 * recommended quest the tip unsubscribes and disables itself. A claim plays a claim effect plus a
 * flying effect to each HUD resource target the reward includes, and each target animates on
 * arrival. Disabling stops those effects.
 */
using UnityEngine;

public class QuestTipDlg : MonoBehaviour
{
    const string hasQuest_vfxPath = "Prefab/VFX/fx_TIps_02";
    const string claim_vfxPath = "Prefab/VFX/fx_Tip_03";
    const string food_vfxPath = "Prefab/VFX/fx_fly";
    const string wood_vfxPath = "Prefab/VFX/fx_fly";
    const string ore_vfxPath = "Prefab/VFX/fx_fly";
    const string silver_vfxPath = "Prefab/VFX/fx_fly";

    QuestData2 quest;
    public UILabel questName;
    public UISprite finish;
    public UISprite questIcon;

    long hasId;
    IVfx cliamEffect;

    public Transform foodTarget;
    public Transform woodTarget;
    public Transform oreTarget;
    public Transform silverTarget;

    public GameObject hadQuest;

    IVfx foodEffect;
    IVfx woodEffect;
    IVfx oreEffect;
    IVfx silverEffect;

    bool _isDestroy = false;

    /// <summary>
    /// Each slot is nulled before the call, so every claim creates a new effect. The slot then
    /// keeps only the latest one, which StopEffect later stops.
    /// </summary>
    void PlayEffect(QuestRewardAgent agent)
    {
        if (agent.HadFoodReward())
        {
			foodEffect = null;
            PlayEffect(ref foodEffect, food_vfxPath, foodTarget);
        }

        if (agent.HadOreReward())
        {
			oreEffect = null;
            PlayEffect(ref oreEffect, ore_vfxPath, oreTarget);
        }

        if (agent.HadWoodReward())
        {
			woodEffect = null;
            PlayEffect(ref woodEffect, wood_vfxPath, woodTarget);
        }

        if (agent.HadSilverReward())
        {
			silverEffect = null;
            PlayEffect(ref silverEffect, silver_vfxPath, silverTarget);
        }
    }

    void StopEffect()
    {
        if (foodEffect != null && foodEffect.IsAlive)
        {
            foodEffect.Stop();
            VfxManager.Instance.Delete(foodEffect);
            foodEffect = null;
        }

        if (woodEffect != null && woodEffect.IsAlive)
        {
            woodEffect.Stop();
            VfxManager.Instance.Delete(woodEffect);
            woodEffect = null;
        }

        if (oreEffect != null && oreEffect.IsAlive)
        {
            oreEffect.Stop();
            VfxManager.Instance.Delete(oreEffect);
            oreEffect = null;
        }

        if (silverEffect != null && silverEffect.IsAlive)
        {
            silverEffect.Stop();
            VfxManager.Instance.Delete(silverEffect);
            silverEffect = null;
        }
    }

    /// <summary>
    /// Replays a stored effect that has stopped playing. Otherwise it creates a new MoveVfx that
    /// flies from its own transform to the target, and stores it only when the slot was empty.
    /// </summary>
    void PlayEffect(ref IVfx effect, string path, Transform to)
    {
        if (effect != null && !effect.IsPlaying)
        {
            effect.Play(this.transform);
        }
        else
        {
            MoveVfx vfx = null;
            vfx = VfxManager.Instance.Create(path) as MoveVfx;
            vfx.from = vfx.transform;
            vfx.to = to;
            // On arrival, OnVfxComplete animates the target's HUDResource if it has one.
            vfx.OnMoveCompleteHandler = OnVfxComplete;
            if(effect == null)
            {
                effect = vfx;
            }
            vfx.Play(this.transform);
        }
    }

    void OnVfxComplete(MoveVfx vfx)
    {
        HUDResource hud = vfx.to.GetComponent<HUDResource>();
        if (hud != null)
        {
            hud.PlayAnimation();
        }
    }

    void Start()
    {
        Refresh();
    }

    void OnEnable()
    {
        AddEventHandler();
        Refresh();
    }

    private void OnRecommendChangedHandler(long questId)
    {
        if(_isDestroy)
        {
            return;
        }
        Refresh();
    }

    /// <summary>
    /// Cleanup runs only while GameEngine reports ready.
    /// </summary>
    void OnDisable()
    {
        if (GameEngine.IsReady())
        {
            RemoveEventHandler();
            StopEffect();    
            if(cliamEffect != null && cliamEffect.IsAlive)
            {
                cliamEffect.Stop();
            }
        }
    }
    /// <summary>
    /// With no recommended quest, the tip unsubscribes and deactivates itself, so it stays hidden
    /// until something enables it again; OnEnable then resubscribes.
    /// </summary>
    void Refresh()
    {
        if (DB.DBManager.inst.DB_Quest.RecommendQuest != null)
        {
            quest = DB.DBManager.inst.DB_Quest.RecommendQuest;
            UpdateUI();
            VfxManager.Instance.Delete(hasId);
            NGUITools.SetActive(hadQuest, true);
        }
        else
        {
            RemoveEventHandler();
            this.gameObject.SetActive(false);
            NGUITools.SetActive(hadQuest, false);
        }
    }

    void AddEventHandler()
    {
        // Removing first keeps handlers from being added twice across repeated enables, and
        // removing a handler that is not attached does nothing.
        RemoveEventHandler();
        PlayerData.inst.QuestManager.OnRecommendQuestChanged += OnRecommendChangedHandler;
        DB.DBManager.inst.DB_Quest.onDataChanged += OnRecommendChangedHandler;
        PlayerData.inst.QuestManager.OnQuestClaimed += OnFinishTask;
    }

    /// <summary>
    /// The event handlers check this flag, so events that arrive after destruction do nothing.
    /// </summary>
    void OnDestroy()
    {
        _isDestroy = true;
    }

    void OnFinishTask(QuestRewardAgent agent)
    {
        if(_isDestroy)
        {
            return;
        }
        // quest finish fx
        cliamEffect = VfxManager.Instance.Create(claim_vfxPath);
        cliamEffect.Play(this.transform);

        PlayEffect(agent);
    }

    void RemoveEventHandler()
    {
        PlayerData.inst.QuestManager.OnRecommendQuestChanged -= OnRecommendChangedHandler;
        DB.DBManager.inst.DB_Quest.onDataChanged -= OnRecommendChangedHandler;
        PlayerData.inst.QuestManager.OnQuestClaimed -= OnFinishTask;
    }

    /// <summary>
    /// Without config info the name is left blank. The finished mark shows only for QUEST_COMPLETE.
    /// </summary>
    void UpdateUI()
    {
        if (quest.Info != null)
        {
            questName.text = I2.Loc.ScriptLocalization.Get(quest.Info.Loc_Name);
        }
        else
        {
            questName.text = string.Empty;
        }

        NGUITools.SetActive(finish.gameObject, quest.Status == QuestData2.QUEST_COMPLETE);
    }

    /// <summary>
    /// An in-progress quest with config info follows its configured HUD link, if one is found, and
    /// a complete quest is claimed. Other states do nothing.
    /// </summary>
    public void OnClickHandler()
    {
        long questID = quest.QuestID;
        if (quest.Status == QuestData2.QUEST_PROGRESS && quest.Info != null)
        {
            QuestLinkHUDInfo questInfo = ConfigManager.inst.DB_QuestLinkHud.GetQuestLinkHudInfo(quest.Info.LinkHudId);
            if (questInfo != null)
            {
                LinkerHub.Instance.Distribute(questInfo.Param);
                LinkerHub.Instance.Init();
            }
        }
        else if (quest.Status == QuestData2.QUEST_COMPLETE)
        {
            PlayerData.inst.QuestManager.ClaimQuest(questID);
        }
    }
}
