/*
 * Shows one alliance temple spell with its cost, lock state and a hint, and turns its single
 * button into the next fitting action. UpdateUI picks a SkillButtonState from the player's rank,
 * any active power-up, the spell's cooldown, an attack target and the alliance's mana. It then
 * demotes a castable but locked spell to INVALID. It runs on show and every second through the
 * oscillator's second event, so the cooldown text counts down. OnSkillBtnPressed acts on the last
 * chosen state: it closes, opens the mana restore popup, enters map targeting mode, or sends the
 * cast request directly.
 */
using System.Collections.Generic;
using I2.Loc;
using System.Collections;
using DB;
using UI;

/// <summary>
/// alliance skill info popup.
/// </summary>
public class SkillInfoPopup:Popup
{
	public UITexture skillTexture; //技能图标
	public UISprite lockSprite; //技能锁定状态图标
	public UISprite manaSprite;
	public UILabel skillName; //技能名
	public UILabel skillDesc; //技能描述
	public UILabel hintText; //技能提示
	public UILabel needSpendCount; //技能消耗
	public UILabel btnHintText; //技能按钮提示
	public UIButton skillBtn; //技能按钮

	private long itemId = 0;					//技能id
	private long attackingAllianceId = 0;		//攻击对象联盟Id
	private bool skillTextureSet = false;		//技能icon是否已加载
	private SkillButtonState curSkillBtnState = SkillButtonState.INVALID;

	public override void OnShow (UIControler.UIParameter orgParam)
	{
		base.OnShow (orgParam);

		// Reset on each show so a missing parameter never reuses an earlier attack target and the
		// icon loads again; itemId keeps its previous value in that case.
		attackingAllianceId = 0;
		skillTextureSet = false;
		SkillInfoPopup.Parameter param = orgParam as SkillInfoPopup.Parameter;
		if(param != null)
		{
			itemId = param.itemId;
			attackingAllianceId = param.attackingAllianceId;
		}
		// The per-second handler is removed again in OnHide.
		AddEventHandler ();
		UpdateUI ();
	}

	public override void OnHide (UIControler.UIParameter orgParam)
	{
		base.OnHide (orgParam);
		RemoveEventHandler ();
	}

	public void OnSkillBtnPressed()
	{
		switch(curSkillBtnState)
		{
			case SkillButtonState.INSUFFICIENT_LEVEL:
			case SkillButtonState.MANA_OTHER_USING:
			case SkillButtonState.MANA_COOLING_DOWN:
			case SkillButtonState.INVALID:
			OnCloseBtnPressed();
			break;

			case SkillButtonState.MANA_NOT_ENOUGH:
			UIManager.inst.OpenPopup("Alliance/DragonAltarRestoreManaPopup", null);
			OnCloseBtnPressed();
			break;

			case SkillButtonState.MANA_CAN_RELEASE:
			TempleSkillInfo skillInfo = ConfigManager.inst.DB_TempleSkill.GetById(itemId);
			if (skillInfo != null)
			{
				// All popups and the current dialog close before casting, so targeting happens on
				// the bare map.
				UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();

				// Spells needing a target with no preset attack alliance go into map targeting
				// mode; otherwise the cast is sent at once.
				if (skillInfo.NeedSelection && attackingAllianceId == 0)
				{
					// If in city mode, switch to world and show cloud
					if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
					{
						// Outside PVP mode the switch happens under cloud cover, with a pending
						// move to the player's city; for area spells, the city is also the initial
						// center.
						UIManager.inst.Cloud.CoverCloud(delegate() {
							GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
							PVPMap.PendingGotoRequest = PlayerData.inst.CityData.Location;

							if(skillInfo.TargetArea > 1)
								PVPSystem.Instance.Map.EnterMultipleSpellMode(skillInfo, PlayerData.inst.CityData.Location);
							else
								PVPSystem.Instance.Map.EnterSingleSpellMode(skillInfo);
						});
					}
					else
					{
						if(skillInfo.TargetArea > 1)
							PVPSystem.Instance.Map.EnterMultipleSpellMode(skillInfo);
						else
							PVPSystem.Instance.Map.EnterSingleSpellMode(skillInfo);
					}
					
				}
				else
				{
					Hashtable para = new Hashtable();
					para["config_id"] = skillInfo.internalId;
					// The target entry is added only when an attacking alliance was passed in, for
					// the disrupt action.
					if(attackingAllianceId != 0)
					{
						Hashtable targetpara = new Hashtable();
						targetpara["alliance_id"] = attackingAllianceId;							
						para["target"] = targetpara;
					}

					MessageHub.inst.GetPortByAction ("AllianceTemple:castSpell").SendRequest (para, 
						delegate (bool result, object pram) {
						// The cast sound plays only on success and only for spells with
						// NeedDonation 0.
						if(result && skillInfo.NeedDonation == 0)
							AudioManager.Instance.PlaySound("sfx_alliance_altar_cast_spell", false);
					}, true);
				}
			}
			break;
		}
	}

	public void OnCloseBtnPressed()
	{
		UIManager.inst.ClosePopup(ID);
	}

	private void UpdateUI()
	{
		DB.AllianceMagicData currentPowerUpSkill = DBManager.inst.DB_AllianceMagic.GetCurrentPowerUpSkill();
		DB.AllianceData allianceData = DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
		TempleSkillInfo skillInfo = ConfigManager.inst.DB_TempleSkill.GetById(itemId);
		// Any active power-up blocks casting, whichever spell it is.
		bool isSkillReleasePowerUp = currentPowerUpSkill != null;
		int cooldown = 0;
		if (allianceData != null && skillInfo != null)
		{
			cooldown = DBManager.inst.DB_AllianceMagic.GetSkillCdTime(PlayerData.inst.allianceId, skillInfo.internalId);
			if (allianceData.manaPoint < skillInfo.spend)
			{
				needSpendCount.color = UnityEngine.Color.red;
			}
		}
        
		// The branch order sets priority: rank first, then active power-up, cooldown, attack
		// target and mana, and the first match decides the state. Example: an R4 member with
		// enough mana and no cooldown gets MANA_CAN_RELEASE.
		if (!Utils.IsR4Member() && !Utils.IsR5Member())
		{
			btnHintText.text = Utils.XLAT("id_uppercase_okay");
			hintText.text = Utils.XLAT("alliance_altar_spell_rank_tip");
			curSkillBtnState = SkillButtonState.INSUFFICIENT_LEVEL;
		}
		else if (isSkillReleasePowerUp)
		{
			btnHintText.text = Utils.XLAT("id_uppercase_okay");
			hintText.text = Utils.XLAT("alliance_altar_spell_busy_tip");
			curSkillBtnState = SkillButtonState.MANA_OTHER_USING;
		}
		else if(cooldown > 0)
		{
			Dictionary<string, string> para = new Dictionary<string, string>();
			para.Add("0", Utils.FormatTime(cooldown, true, false, true));
			btnHintText.text = Utils.XLAT("id_uppercase_okay");
			hintText.text = ScriptLocalization.GetWithPara("alliance_altar_spell_cooldown_remaining", para, true);
			curSkillBtnState = SkillButtonState.MANA_COOLING_DOWN;
		}
		else if (attackingAllianceId != 0)
		{
			// An attack target makes the spell castable without checking mana.
			btnHintText.text = Utils.XLAT("alliance_altar_uppercase_disrupt");
			hintText.text = string.Empty;
			curSkillBtnState = SkillButtonState.MANA_CAN_RELEASE;
		}
		else if (skillInfo != null && allianceData != null && skillInfo.spend <= allianceData.manaPoint)
		{
			btnHintText.text = Utils.XLAT("alliance_altar_cast_spell_button");
			hintText.text = string.Empty;
			curSkillBtnState = SkillButtonState.MANA_CAN_RELEASE;
		}
		else
		{
			btnHintText.text = Utils.XLAT("alliance_altar_use_elixir_button");
			hintText.text = Utils.XLAT("alliance_altar_spell_points_tip");
			curSkillBtnState = SkillButtonState.MANA_NOT_ENOUGH;
		}

		if (skillInfo != null)
		{
			needSpendCount.text = Utils.FormatThousands(skillInfo.spend.ToString());
			skillName.text = skillInfo.Name;
			skillDesc.text = ConfigManager.inst.DB_TempleSkill.GetSkillDescription(itemId);
			// Unlock compares the player's alliance temple level with the skill's unlock level.
			bool isSkillUnlock = Utils.GetPlayerAllianceTempleLevel() >= skillInfo.UnlockLevel;
			NGUITools.SetActive(lockSprite.gameObject, !isSkillUnlock);
			// The icon is loaded only once per show, because UpdateUI runs every second.
			if (!skillTextureSet)
            {
                BuilderFactory.Instance.HandyBuild(skillTexture, "Texture/DragonAltarSkills/" + skillInfo.Icon, null, true, false, string.Empty);
                skillTextureSet = true;
            }
            
			if(!isSkillUnlock)
			{
				// A locked spell cannot be cast, so a castable state becomes INVALID, whose button
				// just closes the popup.
				if(curSkillBtnState == SkillButtonState.MANA_CAN_RELEASE)
				{
					btnHintText.text = Utils.XLAT("id_uppercase_okay");
					hintText.text = string.Empty;
					curSkillBtnState = SkillButtonState.INVALID;
				}

				GreyUtility.Grey(skillTexture.gameObject);
				GreyUtility.Grey(manaSprite.gameObject);
			}
			else
			{
				GreyUtility.Normal(skillTexture.gameObject);
				GreyUtility.Normal(manaSprite.gameObject);
			}
		}
	}

	private void UpdateSkillBtnStatus(bool isEnable)
	{
		skillBtn.isEnabled = isEnable;
		skillBtn.UpdateColor(true);
	}

	private void OnSecondHandler(int time)
	{
		UpdateUI ();
	}

	private void AddEventHandler()
	{
		Oscillator.Instance.secondEvent += OnSecondHandler;
	}

	private void RemoveEventHandler()
	{
		// Unsubscribes only while Oscillator reports it is available.
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= OnSecondHandler;
		}
    }

	public class Parameter : Popup.PopupParameter
	{
		public long itemId;						//技能id
		public long attackingAllianceId;		//攻击对象联盟id
	}

	/// <summary>
	/// Set only by UpdateUI and read by OnSkillBtnPressed, so the button's action follows the most
	/// recent refresh.
	/// </summary>
	public enum SkillButtonState
	{
		INSUFFICIENT_LEVEL = 0,					//联盟等级不够(技能有等级锁定)
		MANA_NOT_ENOUGH,						//蓝不够
		MANA_OTHER_USING,						//联盟在释放技能/使用大招(玩家可以关闭界面等待)
		MANA_CAN_RELEASE,						//蓝充足可释放
		MANA_COOLING_DOWN,						//技能冷却中
		INVALID									//无效状态
	}
}
