/*
 * Drives the dragon knight battle HUD and keeps the spirit (stamina) label, the three talent skill
 * slots, the kill stack icons and the VIP-gated button row in step with the dragon knight and
 * dungeon database records. Start fills the skill bar and the label once. OnEnable and OnDisable
 * add and remove the two data-changed handlers that refresh them afterwards. Slot toggles call
 * back into OnTalentSkillChanged, which sets a flag; Update reads that flag on the next frame and
 * tells BattleManager which skill to use. Update also re-anchors ScenePivot every frame so the
 * scene camera's content follows the room HUD's ground.
 */
using UnityEngine;
using UI;
using I2.Loc;

public class DragonKnightBattleHud : MonoBehaviour
{
    /// <summary>
    /// Number of talent slots that every loop here walks; TalentSlots must hold at least this many
    /// entries.
    /// </summary>
    private const int ASSIGNED_SKILL_COUNT = 3;

    public Camera SceneCamera;
    public Transform ScenePivot;
    public DragonKnightTalentSkillSlot[] TalentSlots;
    public UIGrid KillStackGrid;
    public GameObject KillStackItemPrefab;
    public UIGrid OppKillStackGrid;
    public GameObject OppKillStackItemPrefab;
    public MyPlayerHUD MyHUD;
    public UILabel SpiritValue;
    public Animation SpiritAnimation;
    public UIGrid ButtonGrid;
    public UIButton BagButton;
    public UIButton ItemButotn;
    public DragonKnightSpeedUpButton SpeedButton;
    public UIButton SettingButton;
    public UIButton QuickBattleButton;
    public UIButton MopupButton;
    public UISprite BlueSpirit;
    public UISprite RedSpirit;

    /// <summary>
    /// Starts true, so the first Update sends a skill choice to BattleManager before any toggle
    /// changes. After that only OnTalentSkillChanged sets it.
    /// </summary>
    private bool m_Changed = true;

    // Use this for initialization
    void Start()
    {
        InitiSkillBar();
        // Runs the knight handler once with the current record, so the spirit label is filled
        // before any change event arrives.
        OnKnightChanged(PlayerData.inst.dragonKnightData);
    }

    private void OnEnable()
    {
        DB.DBManager.inst.DB_DragonKnight.onDataChanged += OnKnightChanged;
        DB.DBManager.inst.DB_DragonKnightDungeon.onDataChanged += OnDungeonChanged;
    }

    private void OnDisable()
    {
        // Unsubscribes only while the engine is available, ready and not shutting down, so
        // teardown does not reach into DBManager at that point.
        if (GameEngine.IsAvailable && GameEngine.IsReady() && !GameEngine.IsShuttingDown)
        {
            DB.DBManager.inst.DB_DragonKnight.onDataChanged -= OnKnightChanged;
            DB.DBManager.inst.DB_DragonKnightDungeon.onDataChanged -= OnDungeonChanged;
        }
    }

    public void OnSkip()
    {
        BattleManager.Instance.AutoAttack();
    }

    public void ShowButtons()
    {
        ButtonGrid.gameObject.SetActive(true);
        // Reposition runs after activation so the grid lays out its children again.
        ButtonGrid.Reposition();
    }

    public void HideButtons()
    {
        ButtonGrid.gameObject.SetActive(false);
    }

    // CLIENT EVENT HANDLER
    private void OnKnightChanged(DB.DragonKnightData dragonKnightData)
    {
        // Records for other users are ignored.
        if (dragonKnightData == null || dragonKnightData.UserId != PlayerData.inst.uid)
        {
            return;
        }

        //Update UI
        DragonKnightLevelInfo nextLevelInfo = ConfigManager.inst.DB_DragonKnightLevel.GetByLevel(dragonKnightData.Level);
        const string PROP = "prop_dragon_knight_dungeon_stamina_base_value";
        int deFault = nextLevelInfo.dungeonStamina;
        // The maximum starts from the level table's dungeonStamina and passes through GetFinalData
        // with the stamina property and calc key. The label then shows spirit over that maximum:
        // spirit 12 with a final maximum of 30 reads "12/30".
        int max = dragonKnightData.GetFinalData(PROP, deFault, "calc_dragon_knight_dungeon_stamina");
        SpiritValue.text = string.Format("{0}/{1}", dragonKnightData.Spirit.ToString(), max);

        // Spirit has changed, so the blue/red indicator is checked again.
        UpdateMopupColor();
    }

    private void OnDungeonChanged(DB.DragonKnightDungeonData dungeonData)
    {
        if (dungeonData == null || dungeonData.UserId != PlayerData.inst.uid)
            return;

        // A dungeon change rebuilds slot data and lock state and resets my HUD. It then reloads my
        // player's health and MP from the in-dungeon attribute values. If there is no player yet,
        // only the UI is refreshed.
        InitiSkillBar();
        MyHUD.Reset();
        RoundPlayer myPlayer = BattleManager.Instance.GetMyPlayer();
        if(myPlayer != null)
        {
            myPlayer.SetCurrentValue(DB.DragonKnightAttibute.Type.Health, AttributeCalcHelper.Instance.GetCurrentAttibuteValueInDungen(DB.DragonKnightAttibute.Type.Health, 0L));
            myPlayer.SetCurrentValue(DB.DragonKnightAttibute.Type.MP, AttributeCalcHelper.Instance.GetCurrentAttibuteValueInDungen(DB.DragonKnightAttibute.Type.MP, 0L));
        }
    }
    
    public void ShowBagAndItems()
    {
        BagButton.gameObject.SetActive(true);
        ItemButotn.gameObject.SetActive(true);
    }

    public void HideBagAndItems()
    {
        BagButton.gameObject.SetActive(false);
        ItemButotn.gameObject.SetActive(false);
    }

    public void ShowSpeedAndQuickBattle()
    {
        VIP_Level_Info vipInfo = PlayerData.inst.hostPlayer.VIPLevelInfo;
        bool isVIP = PlayerData.inst.hostPlayer.VIPActive;
        // Speed-up shows when VIP is active and the VIP level has either speed-up privilege. Quick
        // battle needs active VIP with the skip privilege. The mopup button is hidden in this
        // mode.
        SpeedButton.gameObject.SetActive(isVIP && (vipInfo.ContainsPrivilege("dk_dungeon_speedup_2") || vipInfo.ContainsPrivilege("dk_dungeon_speedup_4")));
        QuickBattleButton.gameObject.SetActive(isVIP && vipInfo.ContainsPrivilege("dk_dungeon_skip"));
        MopupButton.gameObject.SetActive(false);
        ButtonGrid.Reposition();
        UpdateMopupColor();
    }

    public void HideSpeedAndQuickBattle()
    {
        SpeedButton.gameObject.SetActive(false);
        QuickBattleButton.gameObject.SetActive(false);
        // Battle buttons hide and mopup takes their place when DragonKnightUtils allows it. The
        // grid is repositioned because its visible children changed.
        MopupButton.gameObject.SetActive(DragonKnightUtils.IsMopupButtonEnabled);
        ButtonGrid.Reposition();
        UpdateMopupColor();
    }

    private void UpdateMopupColor()
    {
        // One of the two spirit sprites shows: blue when spirit is enough, red otherwise.
        BlueSpirit.gameObject.SetActive(DragonKnightUtils.IsSpiritEnough);
        RedSpirit.gameObject.SetActive(!DragonKnightUtils.IsSpiritEnough);
    }

    private void OnTalentSkillChanged()
    {
        m_Changed = true;
    }

    /// <summary>
    /// Lowers every slot's cooldown counter by one. Counters already at zero go negative and still
    /// count as ready.
    /// </summary>
    public void DecreaseCDTime()
    {
        for (int i = 0; i < ASSIGNED_SKILL_COUNT; i ++)
        {
            TalentSlots[i].DecreaseCDTime();
        }
    }

    void Update()
    {
        // Handles toggle changes once. Each toggled slot that is not cooling blinks and its talent
        // id goes to BattleManager; the other slots stop blinking. If no slot qualifies, UserSkill
        // gets 0 as the id. The flag is cleared first, so a change raised during this pass is
        // handled on the next frame.
        if (m_Changed)
        {
            m_Changed = false;
            bool hasTalentSkill = false;
            for (int i = 0; i < ASSIGNED_SKILL_COUNT; i ++)
            {
                if (TalentSlots[i].IsActive && TalentSlots[i].IsNotCooling)
                {
                    // blink active talent
                    TalentSlots[i].Blink();
                    BattleManager.Instance.UserSkill(TalentSlots[i].TalentInfo.internalId, 1L);

                    AudioManager.Instance.PlaySound("sfx_ui_click", false);
                    hasTalentSkill = true;
                }
                else
                {
                    TalentSlots[i].Unblink();
                }
            }
            if (!hasTalentSkill)
            {
                BattleManager.Instance.UserSkill(0L, 1L);
            }
        }

        // Runs every frame, whatever the flag says.
        AlignScene();
    }

    private void AlignScene()
    {
        // There is nothing to align until the dragon knight system reports ready.
        if (!DragonKnightSystem.Instance.IsReady)
        {
            return;
        }
        Camera ui = DragonKnightSystem.Instance.Controller.RoomHud.RoomCamera;
        Transform ground = DragonKnightSystem.Instance.Controller.RoomHud.RoomGroundTransform;
        // Unity's implicit bool checks also reject destroyed objects, not only null references.
        if (ui && ground && SceneCamera && ScenePivot)
        {
            // Maps the ground origin from the room camera into screen space, then into the scene
            // camera's world, using the screen z as depth. Doing the same for a point one local
            // unit above the ground gives the ground's up direction as the scene camera sees it.
            Vector3 v1 = ui.WorldToScreenPoint(ground.position);
            Vector3 sv1 = SceneCamera.ScreenToWorldPoint(v1);
            Vector3 v2 = ground.TransformPoint(Vector3.up);
            Vector3 sv2 = ui.WorldToScreenPoint(v2);
            Vector3 sv12 = SceneCamera.ScreenToWorldPoint(sv2);
            Vector3 direction = sv12 - sv1;
            // Zeroing z keeps the direction in the XY plane before it is normalized.
            direction.z = 0;
            direction.Normalize();

            Vector3 forward = ScenePivot.forward;
            Vector3 right = Vector3.Cross(direction, forward);

            // Up is set from the projected direction. Forward is written back from the value read
            // earlier, and right is the cross product of the two.
            ScenePivot.up = direction;
            ScenePivot.forward = forward;
            ScenePivot.right = right;

            sv1.z = 0;
            // The pivot moves onto the projected ground point with z forced to 0.
            ScenePivot.position = sv1;
        }
    }

    // for buttons
    private void InitiSkillBar()
    {
        // Slots whose index is below the unlocked count are unlocked; a count of 2 unlocks slots 0
        // and 1 and locks slot 2. The OnChanged hook is rewired on every call, replacing any
        // earlier delegate.
        int skillslotUnlocked = DragonKnightUtils.GetActiveSkillSlotCount();

        for (int i = 0; i < ASSIGNED_SKILL_COUNT; i ++)
        {
            TalentSlots[i].OnChanged = OnTalentSkillChanged;
            TalentSlots[i].Unlock(i < skillslotUnlocked);
        }
        DB.DragonKnightDungeonData dungeonData = DB.DBManager.inst.DB_DragonKnightDungeon.Get(PlayerData.inst.uid);
        // Without dungeon data the slots get their lock state but no new skill data.
        if (dungeonData == null)
        {
            return;
        }
        DB.DragonKnightAssignedSkill assignedSkill = dungeonData.AssignedSkill;

        for (int i = 0; i < ASSIGNED_SKILL_COUNT; i ++)
        {
            // Assigned skills are numbered from 1, so slot 0 reads position 1.
            long skillId = assignedSkill.GetTalentSkill(i + 1);
            TalentSlots[i].SetData(skillId);
        }
    }

    public void PlayerNoSpiritVFX()
    {
        SpiritValue.color = Color.red;
        // The label's GameObject must carry an AnimationEventReceiver. Its end callback turns the
        // label white again.
        SpiritAnimation.Play();
        var receiver = SpiritValue.GetComponent<AnimationEventReceiver>();
        receiver.onAnimationEnd = OnAnimationEnd;
    }

    private void OnAnimationEnd()
    {
        SpiritValue.color = Color.white;
    }

    public void EnableSkillBar()
    {
        int skillslotUnlocked = DragonKnightUtils.GetActiveSkillSlotCount();
        for (int i = 0; i < ASSIGNED_SKILL_COUNT; i ++)
        {
            // Slots only store the flag; each slot's own Update applies it every frame.
            TalentSlots[i].SetEnable(true);
        }
    }

    public void DisableSkillBar()
    {
        int skillslotUnlocked = DragonKnightUtils.GetActiveSkillSlotCount();
        for (int i = 0; i < ASSIGNED_SKILL_COUNT; i ++)
        {
            TalentSlots[i].SetEnable(false);
        }
    }

    public void AddKillStackItem(long talentSkillId, System.Action callback)
    {
        // Each call clones the prefab under the kill stack grid. The local transform is reset
        // after reparenting because assigning a parent keeps the world pose. The grid is not
        // repositioned here.
        var killstackItem = UnityEngine.Object.Instantiate<GameObject>(KillStackItemPrefab);
        killstackItem.SetActive(true);
        killstackItem.transform.parent = KillStackGrid.transform;
        killstackItem.transform.localPosition = Vector3.zero;
        killstackItem.transform.localRotation = Quaternion.identity;
        killstackItem.transform.localScale = Vector3.one;

        KillStackItem item = killstackItem.GetComponent<KillStackItem>();

        item.SetData(talentSkillId);
        // The caller's callback becomes the item's OnDestroy hook.
        item.OnDestroy = callback;
    }

    public void AddOppKillStackItem(long talentSkillId, System.Action callback)
    {
        // Works like AddKillStackItem, using the opponent's grid and prefab.
        var killstackItem = UnityEngine.Object.Instantiate<GameObject>(OppKillStackItemPrefab);
        killstackItem.SetActive(true);
        killstackItem.transform.parent = OppKillStackGrid.transform;
        killstackItem.transform.localPosition = Vector3.zero;
        killstackItem.transform.localRotation = Quaternion.identity;
        killstackItem.transform.localScale = Vector3.one;

        KillStackItem item = killstackItem.GetComponent<KillStackItem>();

        item.SetData(talentSkillId);
        item.OnDestroy = callback;
    }

    public void TriggerCoolDownTimer(long talentSkillId)
    {
        // Ids that match no assigned slot are ignored.
        DragonKnightTalentSkillSlot slot = FindSkillSlot(talentSkillId);

        if (slot != null)
        {
            slot.Trigger();
        }
    }

    public void OnInventoryBtnClick()
    {
        UIManager.inst.OpenPopup("DragonKnight/DragonKnightDungeonInventoryPopup", null);
    }

    public void OnTemporaryItemClicked()
    {
        UIManager.inst.OpenPopup("DungeonTemporaryItemsPopup", null);
    }

    private DragonKnightTalentSkillSlot FindSkillSlot(long talentSkillId)
    {
        for (int i = 0; i < ASSIGNED_SKILL_COUNT; i ++)
        {
            // Returns the first of the three slots whose talent matches. Slots that are null or
            // have no talent are skipped.
            if (TalentSlots[i] != null && TalentSlots[i].TalentInfo != null && TalentSlots[i].TalentInfo.internalId == talentSkillId)
            {
                return TalentSlots[i];
            }
        }
        return null;
    }

    public void OnQuitBattle()
    {
        UIManager.inst.OpenPopup("DragonKnight/DragonKnightDungeonSettingPopup", null);
    }

    //This is the Mopup Button that originally was designed for self mopup
    public void OnMopupClick()
    {
        // Checks run in a fixed order, and the first that fails decides the outcome: missing
        // config, VIP level below the tier-1 minimum, inactive VIP, too little spirit, current
        // level already done, nothing further to mop up. Only after these do privilege tiers get
        // tried, highest first, so a tier-3 player never sees the lower-tier dialogs. A player
        // with none of the three tiers gets no response.
        VIP_Level_Info vipInfo = ConfigManager.inst.DB_VIP_Level.GetMinLevelLimitForPrivilege("dk_dungeon_layer_complete_1");
        VIP_Level_Info playerVIPInfo = PlayerData.inst.hostPlayer.VIPLevelInfo;
        bool playerVIPActive = PlayerData.inst.hostPlayer.VIPActive;

        // If no minimum VIP level is configured, the click only logs an error.
        if (vipInfo == null)
        {
            D.error("[DragonKnightBattleHud]OnMopupClick: vip privilege for mopup is not configured.");
            return;
        }

        //VIP is not enough
        if (playerVIPInfo.Level < vipInfo.Level)
        {
            // The content puts the required VIP level in as parameter 0, and yes opens the VIP
            // dialog.
            MessageBoxWith2Buttons.Parameter parameter = new MessageBoxWith2Buttons.Parameter();
            parameter.title = Utils.XLAT("dragon_knight_raid_vip_low_title");
            parameter.content = ScriptLocalization.GetWithPara("dragon_knight_raid_must_activate_vip_description", new System.Collections.Generic.Dictionary<string, string>(){{"0", vipInfo.Level.ToString()}}, true);
            parameter.no = Utils.XLAT("id_uppercase_cancel");
            parameter.yes = Utils.XLAT("vip_upgrade_button");
            parameter.yesCallback = () =>
            {
                UIManager.inst.OpenDlg("VIP/VipBaseDlg");
            };
            UIManager.inst.OpenPopup("MessageBoxWith2Buttons", parameter);
        }
        //VIP not activated
        else if (!playerVIPActive)
        {
            // The content matches the level-too-low box, but yes opens the VIP items dialog.
            MessageBoxWith2Buttons.Parameter parameter = new MessageBoxWith2Buttons.Parameter();
            parameter.title = Utils.XLAT("dragon_knight_vip_not_open_title");
            parameter.content = ScriptLocalization.GetWithPara("dragon_knight_raid_must_activate_vip_description", new System.Collections.Generic.Dictionary<string, string>(){{"0", vipInfo.Level.ToString()}}, true);
            parameter.no = Utils.XLAT("id_uppercase_cancel");
            parameter.yes = Utils.XLAT("vip_activate_button");
            parameter.yesCallback = () =>
            {
                UIManager.inst.OpenDlg("VIP/VIPItemsDlg");
            };
            UIManager.inst.OpenPopup("MessageBoxWith2Buttons", parameter);
        }
        //isn't enough stamina for even one level
        else if (!DragonKnightUtils.IsSpiritEnough)
        {
            UIManager.inst.toast.Show(Utils.XLAT("dragon_knight_raid_stamina_low_description"));
        }
        else if (DragonKnightUtils.IsCurrentLevelDone)
        {
            UIManager.inst.toast.Show(Utils.XLAT("dragon_knight_floor_explored_description"));
        }
        //Finally we check if we can mopup for even 1 more floor
        else if (!DragonKnightUtils.CanMopupFurther)
        {
            // Shows the same message as the level-done case.
            UIManager.inst.toast.Show(Utils.XLAT("dragon_knight_floor_explored_description"));
        }
        else if (playerVIPInfo.ContainsPrivilege("dk_dungeon_layer_complete_3"))
        {
            // Tier 3 lets the player pick floors in a popup.
            UIManager.inst.OpenPopup("DragonKnight/DungeonMopupFloorSelectionPopup", null);
        }
        else if (playerVIPInfo.ContainsPrivilege("dk_dungeon_layer_complete_2"))
        {
            // Tier 2 shows a one-button box with the spirit cost of one floor and the VIP level
            // that unlocks tier 3. Okay mops up the current dungeon level and opens the completion
            // popup only when the job reports success.
            VIP_Level_Info currentLevelInfo = ConfigManager.inst.DB_VIP_Level.GetMinLevelLimitForPrivilege("dk_dungeon_layer_complete_3");
            MessageBoxWith1Button.Parameter parameter = new MessageBoxWith1Button.Parameter();
            parameter.Title = Utils.XLAT("dragon_knight_raid_remaining_title");
            parameter.Content = ScriptLocalization.GetWithPara("dragon_knight_raid_stamina_floor_spend_description", new System.Collections.Generic.Dictionary<string, string>(){{"0", DragonKnightUtils.GetMopupStaminaNeeded(1).ToString()}}, true) + "\n" + ScriptLocalization.GetWithPara("dragon_knight_raid_vip_floors_description", new System.Collections.Generic.Dictionary<string, string>(){{"0", currentLevelInfo.Level.ToString()}}, true);
            parameter.Okay = Utils.XLAT("id_uppercase_plunder");
            parameter.OkayCallback = () =>
            {
                DragonKnightUtils.MopupOneLevelWithJob((int)DragonKnightUtils.CurrentDungeonLevel, (bool ret)=> {
                    if (ret)
                    {
                        UIManager.inst.OpenPopup("DragonKnight/DungeonMopupCompletePopup", null);
                    }
                });
            };
            UIManager.inst.OpenPopup("MessageBoxWith1Button", parameter);
        }
        else if (playerVIPInfo.ContainsPrivilege("dk_dungeon_layer_complete_1"))
        {
            // Tier 1 shows a confirm/cancel box with the one-floor cost and the VIP level for tier
            // 2. On success, confirm opens DungeonCanelPopup rather than the completion popup.
            VIP_Level_Info nextLevelInfo = ConfigManager.inst.DB_VIP_Level.GetMinLevelLimitForPrivilege("dk_dungeon_layer_complete_2");
            MessageBoxWith2Buttons.Parameter parameter = new MessageBoxWith2Buttons.Parameter();
            parameter.title = Utils.XLAT("dragon_knight_raid_remaining_title");
            parameter.content = ScriptLocalization.GetWithPara("dragon_knight_raid_remaining_description", new System.Collections.Generic.Dictionary<string, string>(){{"0", DragonKnightUtils.GetMopupStaminaNeeded(1).ToString()}}, true) + "\n" + ScriptLocalization.GetWithPara("dragon_knight_raid_vip_instant_description", new System.Collections.Generic.Dictionary<string, string>(){{"0", nextLevelInfo.Level.ToString()}}, true);
            parameter.no = Utils.XLAT("id_uppercase_cancel");
            parameter.yes = Utils.XLAT("id_uppercase_confirm");
            parameter.yesCallback = () =>
            {
                DragonKnightUtils.MopupOneLevelWithJob((int)DragonKnightUtils.CurrentDungeonLevel, (bool ret)=> {
                    if (ret)
                    {
                        UIManager.inst.OpenPopup("DragonKnight/DungeonCanelPopup", null);
                    }
                });
            };
            UIManager.inst.OpenPopup("MessageBoxWith2Buttons", parameter);
        }
    }

    // ------------ Experimental toggle picking ------------------
    private void OnTap(TapGesture gesture)
    {
        Ray ray = SceneCamera.ScreenPointToRay(gesture.Position);
        RaycastHit hit;
        // The ray from the scene camera through the tap hits only colliders on the DragonBattle
        // layer, at any distance.
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("DragonBattle")))
        {
            GuardEventReceiver receiver = hit.collider.gameObject.GetComponentInChildren<GuardEventReceiver>();
            // Only a living player becomes the new target. The receiver is looked up on the hit
            // object or its children.
            if (receiver.Player.IsAlive)
            {
                BattleManager.Instance.ChangeTarget(receiver.Player.PlayerId);
            }
        }
    }
    // ------------ End -------------------------------------------
}
