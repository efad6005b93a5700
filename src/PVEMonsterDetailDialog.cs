/*
 * Shows details for the monster on a map tile: coordinates, level and name, description,
 * recommended power, spirit cost, five reward slots and a 3D preview model. OnShow finds the tile
 * from the parameter's coordinate, spawns a PVEMonsterPreview on the UI3D layer and calls
 * UpdateUI. The attack button is gated in two ways: isEnabled depends on the kingdom and foreigner
 * checks, and its visibility depends on the player's monster level. AttackHandler checks march
 * slots and spirit before opening the march allocation dialog. OnFindMonsterHandler asks the
 * server for a nearby monster the player can fight and moves the map there.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using DB;
using UI;

public class PVEMonsterDetailDialog : UI.Dialog
{
    public class Parameter : UI.Dialog.DialogParameter
    {
        public Coordinate coordinate;
    }

    public UILabel title;
    public UILabel desc;
    public UILabel labelX;
    public UILabel labelY;
	public UILabel power;
    public UITexture monsterIcon;
    public RewardNormalItem[] rewardItems;
    public UILabel spirit;
    public UIButton attackBt;
    public UILabel normalTip;
    public PVEMonsterPreview previewPrefab;

    private Coordinate _targetLocation;
    /// <summary>
    /// Tile found at the target coordinate. UpdateUI returns early when it is null.
    /// </summary>
    private TileData _tileData;

    GameObject monster;
    PVEMonsterPreview preview = null;

    /// <summary>
    /// True when the player's monster level is at most one below the monster's level. It decides
    /// whether the attack button or the level tip is shown.
    /// </summary>
    private bool _open = false;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        Parameter param = orgParam as Parameter;
        if (orgParam != null)
        {
            _targetLocation = param.coordinate;
            _tileData = PVPMapData.MapData.GetReferenceAt(_targetLocation);
        }

        // This dialog owns the preview copy. Clear destroys it on hide, so each show creates a
        // fresh one.
        monster = Object.Instantiate(previewPrefab.gameObject);
        NGUITools.SetActive(monster, true);
        preview = monster.GetComponent<PVEMonsterPreview>();
        NGUITools.SetLayer(monster, LayerMask.NameToLayer("UI3D"));
        preview.InitializeCharacter(_tileData);

        UpdateUI();
    }

    void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSecond;
    }

    /// <summary>
    /// Every second, re-runs the attack gating. It closes the dialog once the tile has an owner and
    /// its Value has dropped to zero or below.
    /// </summary>
    void OnSecond(int serverTime)
    {
        CheckAttack();
        if (_tileData != null && _tileData.OwnerID > 0 && _tileData.Value <= 0)
        {
            OnCloseHandler();
        }
    }


    void CheckAttack()
    {
        WorldEncounterData tileData = ConfigManager.inst.DB_WorldEncount.GetData(_tileData.ResourceId);
        if (tileData != null)
        {
            int monsterLevel;
            bool tryParse = int.TryParse(tileData.level, out monsterLevel);
            // With monster_level 4 the player may attack level 5 monsters (4 >= 5 - 1) but not
            // level 6.
            _open = PlayerData.inst.userData.monster_level >= monsterLevel - 1;

            NGUITools.SetActive(attackBt.gameObject, _open);
            NGUITools.SetActive(normalTip.gameObject, !_open);
        }
    }

    public void OnCloseHandler()
    {
        UIManager.inst.CloseDlg();
    }

    public void OnInfoHandler()
    {
        UIManager.inst.OpenPopup("InfoKingdom", new InfoKingdom.Parameter() { initIndex = 1 });
    }

    public void OnFindMonsterHandler()
    {
        HubPort findMaxMonsterPort = MessageHub.inst.GetPortByAction("map:findNearbyMaxLevelMonsterUserCanFight");
        // The request sends no parameters, and nothing happens when it fails.
        findMaxMonsterPort.SendRequest(null, (bool ret, object orgData) =>
        {
            if (ret)
            {
                // On success the dialog closes before any navigation. A returned table gives the
                // kingdom and map coordinates to jump to.
                OnCloseHandler();

                Hashtable result = orgData as Hashtable;
                if (result != null)
                {
                    Coordinate target = new Coordinate();
                    DatabaseTools.UpdateData(result, "world_id", ref target.K);
                    DatabaseTools.UpdateData(result, "map_x", ref target.X);
                    DatabaseTools.UpdateData(result, "map_y", ref target.Y);
                    PVPSystem.Instance.Map.GotoLocation(target, true);
                }
                else
                {
                    // With no result, a toast names the next monster level, one above the player's
                    // current monster_level.
                    UIManager.inst.toast.Show(string.Format(Utils.XLAT("toast_no_monster_nearby"), PlayerData.inst.userData.monster_level + 1), null, 3f);
                }
            }
        }, true);
    }

    void Clear()
    {
        // Resets each reward slot and destroys the preview object created in OnShow.
        for (int i = 0; i < rewardItems.Length; ++i)
        {
            rewardItems[i].Clear();
        }

        Object.Destroy(monster);
        preview = null;
    }

    void RemoveEventHandler()
    {
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecond;
    }

    void UpdateUI()
    {
        if (_tileData == null)
        {
            return;
        }

        // A foreigner outside InHeitudi cannot attack at all. Otherwise attacking is allowed only
        // when the tile's kingdom (K) matches the player's city's kingdom.
        if (PVPSystem.Instance.Map.IsForeigner() && !PVPMap.InHeitudi(_targetLocation))
        {
            attackBt.isEnabled = false;
        }
        else
        {
            attackBt.isEnabled = _tileData.Location.K == PlayerData.inst.playerCityData.cityLocation.K;
        }

        WorldEncounterData tileData = ConfigManager.inst.DB_WorldEncount.GetData(_tileData.ResourceId);
        labelX.text = _targetLocation.X.ToString();
        labelY.text = _targetLocation.Y.ToString();
        if (tileData != null)
        {
            int monsterLevel;
            bool tryParse = int.TryParse(tileData.level, out monsterLevel);
            _open = PlayerData.inst.userData.monster_level >= monsterLevel - 1;

            // In the Second tutorial test group the description becomes tutorial text. If
            // equipment_level is set (not -1), it uses the equipment-crafting text with the
            // monster name as "0" and the level as "1". Otherwise it uses the slain-monster text
            // with only the name.
            if (TutorialManager.Instance.EarlyGoalType == TutorialManager.ABTestType.Second)
            {
                Dictionary<string, string> para = new Dictionary<string, string>();
                if (tileData.equipment_level != -1)
                {
                    para.Add("0", tileData.Name);
                    para.Add("1", tileData.equipment_level.ToString());
                    desc.text = ScriptLocalization.GetWithPara("tutorial_pointer_craft_equipment_description", para);
                }
                else
                {
                    para.Add("0", tileData.Name);
                    desc.text = ScriptLocalization.GetWithPara("tutorial_pointer_slain_monster_items_description", para);
                }
                desc.color = Utils.GetColorFromHex(16777215);
            }
            else
            {
                desc.text = tileData.Desc;
            }

            if (title != null)
            {
                string monsterDetail = tileData.Name;
                title.text = Utils.XLAT("id_lv") + monsterLevel + " " + monsterDetail;
            }

			power.text = tileData.recommended_power.ToString();
            // The spirit cost is cost_energy run through the "calc_monster_spirit_cost" benefit
            // calculation. AttackHandler computes it the same way, so the displayed cost and the
            // checked cost agree.
            int reqSpirit = ConfigManager.inst.DB_BenefitCalc.GetFinalData(tileData.cost_energy, "calc_monster_spirit_cost");
            spirit.text = reqSpirit.ToString();

            // All five reward slots are filled, so rewardItems must hold at least five entries.
            // Each image path is the UI text path plus the configured image name.
            rewardItems[0].SetData(RewardNormalItem.RewardType.item, ScriptLocalization.Get(tileData.reward_display_name_1, true),
                                    Utils.GetUITextPath() + tileData.reward_display_image_1);
            rewardItems[1].SetData(RewardNormalItem.RewardType.item, ScriptLocalization.Get(tileData.reward_display_name_2, true),
                                   Utils.GetUITextPath() + tileData.reward_display_image_2);
            rewardItems[2].SetData(RewardNormalItem.RewardType.item, ScriptLocalization.Get(tileData.reward_display_name_3, true),
                                   Utils.GetUITextPath() + tileData.reward_display_image_3);
            rewardItems[3].SetData(RewardNormalItem.RewardType.item, ScriptLocalization.Get(tileData.reward_display_name_4, true),
                                   Utils.GetUITextPath() + tileData.reward_display_image_4);
            rewardItems[4].SetData(RewardNormalItem.RewardType.item, ScriptLocalization.Get(tileData.reward_display_name_5, true),
                                   Utils.GetUITextPath() + tileData.reward_display_image_5);

            HeroData hero = DBManager.inst.DB_hero.Get(PlayerData.inst.uid);
            // The cost turns red when the hero's current spirit is below it, which is the same
            // condition that makes AttackHandler refuse the attack.
            if (hero.spirit < reqSpirit)
            {
                spirit.color = Color.red;
            }
            else
            {
                spirit.color = Color.white;
            }

            Dictionary<string, string> para2 = new Dictionary<string, string>();
            para2.Add("num", (PlayerData.inst.userData.monster_level + 1).ToString());
            normalTip.text = ScriptLocalization.GetWithPara("monster_attack_recommended_monster_level_description", para2);

            NGUITools.SetActive(attackBt.gameObject, _open);
            NGUITools.SetActive(normalTip.gameObject, !_open);
        }
    }



    public void AttackHandler()
    {
        // Stops here when the used march slots already reach the city's slot count.
        if (DBManager.inst.DB_March.GetUsedMarchSlotCount(false) >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }

        HeroData hero = DBManager.inst.DB_hero.Get(PlayerData.inst.uid);

        // With no encounter config for the tile, no attack starts. Otherwise the hero must have at
        // least the computed spirit cost.
        WorldEncounterData tileData = ConfigManager.inst.DB_WorldEncount.GetData(_tileData.ResourceId);
        if (tileData != null)
        {
            int reqSpirit = ConfigManager.inst.DB_BenefitCalc.GetFinalData(tileData.cost_energy, "calc_monster_spirit_cost");
            if (hero.spirit < reqSpirit)
            {
                UIManager.inst.toast.Show(ScriptLocalization.Get("monster_attack_not_enough_stamina_description", true), null, 3f);
                return;
            }
        }
        else
        {
            return;
        }

        // The march dialog gets the target location, the monsterAttack type and the same spirit
        // cost that was just checked.
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
                location = _targetLocation,
                marchType = MarchAllocDlg.MarchType.monsterAttack,
                energyCost = ConfigManager.inst.DB_BenefitCalc.GetFinalData(tileData.cost_energy, "calc_monster_spirit_cost"),
            },
            true, true, true);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        // RemoveEventHandler checks Oscillator.IsAvailable before unsubscribing, so hiding works
        // even when no oscillator exists.
        base.OnHide(orgParam);
        RemoveEventHandler();
        Clear();
    }
}
