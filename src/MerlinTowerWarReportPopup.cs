/*
 * Battle-result popup for Merlin tower fights, built on the shared war report popup. OnShow turns
 * the mail hashtable into a mail entry and hands it to the base class, then plays a win or lose
 * sound and fills the result area. On a win, the texts and reward row differ for a monster fight,
 * a revenge, and any other battle; on a loss, monster fights and revenges share one text and other
 * battles show a resting time. A win shown right after battle also spawns a win effect, which
 * OnHide destroys. Hiding after a won monster fight then opens the buff store for the player's
 * current layer.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UI;

public class MerlinTowerWarReportPopup : WarReportPopup
{
	#region vfx
	private const string PVP_RESULT_WIN_VFX = "fx_AnniversaryKingWarPopup_win";
	private const string VFX_PATH = "Prefab/Anniversary/";
	#endregion
	public class Parameter : BaseReportPopup.Parameter
	{
		public Hashtable mailData;
		public bool winWar;
		public bool openAfterBattle;
		public bool isFightMonster;
		public int battleId;
	}

	[SerializeField]
	private UILabel _labelBattleResult;

	[SerializeField]
	private UILabel _labelBattleResultDesc;

	[SerializeField]
	private UITexture _textureBattleResult;

	[SerializeField]
	private UITexture _textureBattleFrame;


    [SerializeField]
    private GameObject _rootMerlinTowerAttackReward;

    [SerializeField]
    private UILabel _labelMagicName;

    [SerializeField]
    private UILabel _labelMagicCount;

    [SerializeField]
    private UITexture _textureMagicCrystal;

    [SerializeField]
    private UISprite _spriteMagicFire;
    
	private Hashtable _mailData;

    private bool _winWar;

    private bool _openAfterBattle;

    private bool _isFightMonster;

    private GameObject _vfxObj;

    private string _vfxName = string.Empty;

	public override string Type
	{
		get
		{
			return "MerlinTower/MerlinTowerWarReportPopup";
		}
	}

    /// <summary>
    /// Looks up the tower level config by parsing othertd.uid as the level id. It applies only to
    /// monster fights and returns null otherwise. Each access parses the uid and queries the config
    /// again.
    /// </summary>
    protected MagicTowerMainInfo MerlinTowerMainInfo
    {
        get
        {
            if (_isFightMonster && othertd != null)
            {
                long levelId = 0;
                long.TryParse(othertd.uid, out levelId);
                MagicTowerMainInfo info = ConfigManager.inst.DB_MagicTowerMain.GetData(levelId);
                return info;
            }
            return null;
        }
    }

	public override void OnShow(UIControler.UIParameter orgParam = null)
	{
		var tmp = orgParam as Parameter;
		if (tmp != null)
		{
			_mailData = tmp.mailData;
			_winWar = tmp.winWar;
			_openAfterBattle = tmp.openAfterBattle;
			_isFightMonster = tmp.isFightMonster;
			// The base popup reads the mail entry and hashtable from the parameter, so they are
			// attached before base.OnShow runs.
			if (_mailData != null)
			{
				AbstractMailEntry mailEntry = new AbstractMailEntry();
				mailEntry.ApplyData(_mailData);
				tmp.hashtable = _mailData;
				tmp.mail = mailEntry;
			}
		}

        _showLegend = true;
        _isMerlinTowerFightMonster = _isFightMonster;
		base.OnShow(tmp);

		if(_winWar)
		{
			AudioManager.Instance.StopAndPlaySound("sfx_dragon_knight_pvp_win");
		}
		else
		{
			AudioManager.Instance.StopAndPlaySound("sfx_dragon_knight_pvp_lose");
		}

		UpdateUI();
	}

	public override void OnHide(UIControler.UIParameter orgParam = null)
	{
		base.OnHide(orgParam);

		DeleteVFX();

		this.CheckStatusAfterClose();

        // Only a won monster fight leads on to the buff store, for the layer the payload reports
        // as current when the popup hides.
        if (_winWar && _isFightMonster)
        {
           MagicTowerMainInfo layerInfo = MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo;
           if (layerInfo != null)
           {
               MerlinTowerBuffStorePopup.Parameter param = new MerlinTowerBuffStorePopup.Parameter();
               param.layer = layerInfo.Level;
               UIManager.inst.OpenPopup("MerlinTower/MerlinTowerBuffStorePopup", param);
           }
        }
	}

	public void OnCloseClicked()
	{
		UIManager.inst.ClosePopup(ID);
	}

	private void CheckStatusAfterClose()
	{
	}

	private void UpdateUI()
	{
		title.text = Utils.XLAT("tower_battle_results_title");

        // All three reward elements start hidden, and each win branch turns on the root plus only
        // the icon it needs.
        NGUITools.SetActive(_rootMerlinTowerAttackReward, false);
        NGUITools.SetActive(_textureMagicCrystal.gameObject,false);
        NGUITools.SetActive(_spriteMagicFire.gameObject, false);
		if (_winWar)
		{
			_labelBattleResult.text = Utils.XLAT("dragon_knight_pvp_success");
            if (_isFightMonster)
            {
                Dictionary<string, string> para = new Dictionary<string, string>();
                if (MerlinTowerMainInfo != null)
                {
                    para.Add("0", MerlinTowerMainInfo.Magic.ToString());
                    // Placeholder 1 shows the MineLevel of Level + 1; when no config exists for
                    // that level, the current MineLevel is used instead.
                    MagicTowerMainInfo info = ConfigManager.inst.DB_MagicTowerMain.GetDataWithLevel(MerlinTowerMainInfo.Level + 1);
                    if (info != null)
                    {
                        para.Add("1", info.MineLevel.ToString());
                    }
					else
					{
                        para.Add("1", MerlinTowerMainInfo.MineLevel.ToString());
					}
                	_labelBattleResultDesc.text = I2.Loc.ScriptLocalization.GetWithPara("tower_battle_victory_description", para,true);

                    ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem("item_magic_tower_coin_1");
                    if (itemInfo != null)
                    {
                        _labelMagicName.text = Utils.XLAT("tower_mana_name");
                        // The reward row shows the level's Magic value with the fire sprite. The
                        // coin item config is looked up only to check that it exists.
                        _labelMagicCount.text = "+" + MerlinTowerMainInfo.Magic.ToString();
                        NGUITools.SetActive(_rootMerlinTowerAttackReward, true);
                        NGUITools.SetActive(_spriteMagicFire.gameObject, true);
                    }
                }
            }
            else if (maildata.IsInMerlinTowerRevenge())
            {
                _labelBattleResultDesc.text = Utils.XLAT("tower_loot_name");
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem("item_magic_tower_coin_1");
                if (itemInfo != null)
                {
                    int count = 0;
                    // The looted crystal count comes from the mail's nested data table. It stays 0
                    // when the table or its crystal key is missing, or when the value does not
                    // parse.
                    if (_mailData != null && _mailData["data"] != null)
                    {
                        Hashtable data = _mailData["data"] as Hashtable;
                        if (data != null && data.ContainsKey("crystal"))
                        {
                            int.TryParse(data["crystal"].ToString(), out count);
                        }
                    }
                    _labelMagicName.text = itemInfo.LocName;
                    _labelMagicCount.text = "+" + count.ToString();
                    EquipmentManager.Instance.ConfigQualityLabelWithColor(_labelMagicName, itemInfo.Quality);
                    NGUITools.SetActive(_rootMerlinTowerAttackReward, true);
                    NGUITools.SetActive(_textureMagicCrystal.gameObject, true);
                }
            }
            else
            {
                _labelBattleResultDesc.text = Utils.XLAT("tower_battle_victory_subtitle");
            }
				
			BuilderFactory.Instance.HandyBuild(_textureBattleResult, "Texture/DragonKnight/DungeonTexture/dragon_knight_pvp_result_win", null, true);
			BuilderFactory.Instance.HandyBuild(_textureBattleFrame, "Texture/GUI_Textures/annv_winner", null, true);
			// The win effect and a second win sound play only when openAfterBattle is set.
			if (_openAfterBattle)
			{
				_vfxName = PVP_RESULT_WIN_VFX;
				SetVFX(_vfxName);
				AudioManager.Instance.PlaySound("sfx_dragon_knight_pvp_win", false);
			}
		}
		else
		{
			_labelBattleResult.text = Utils.XLAT("dragon_knight_pvp_fail");
            if (_isFightMonster || maildata.IsInMerlinTowerRevenge())
            {
                _labelBattleResultDesc.text = Utils.XLAT("trial_challenge_fail_description");
            }
			else
			{    
                Dictionary<string, string> para = new Dictionary<string, string>();
                // The resting time comes from game config. If that entry is missing, the
                // description label keeps whatever text it already had.
                GameConfigInfo gameConfigInfo = ConfigManager.inst.DB_GameConfig.GetData("magic_tower_dressing_time_min");
				if (gameConfigInfo != null)
				{
                    para.Add("0", Utils.FormatTime(gameConfigInfo.ValueInt, true, false, true));
                    _labelBattleResultDesc.text = I2.Loc.ScriptLocalization.GetWithPara("tower_battle_lost_troops_resting_description", para,true);
				}
        	}
		
			BuilderFactory.Instance.HandyBuild(_textureBattleResult, "Texture/DragonKnight/DungeonTexture/dragon_knight_pvp_result_lose", null, true);
			BuilderFactory.Instance.HandyBuild(_textureBattleFrame, "Texture/GUI_Textures/annv_lost", null, true);

			if (_openAfterBattle)
			{
				AudioManager.Instance.PlaySound("sfx_dragon_knight_pvp_lose", false);
			}
		}
			
		sv.ResetPosition();
	}

	#region VFX
	private void SetVFX(string vfxUsedName)
	{
		if (!string.IsNullOrEmpty(vfxUsedName))
		{
			// _vfxObj first holds the loaded prefab and is then replaced by its instance, which is
			// parented to the result texture at local zero position and unit scale.
			_vfxObj = AssetManager.Instance.HandyLoad(VFX_PATH + vfxUsedName, typeof(GameObject)) as GameObject;

			if (_vfxObj != null)
			{
				_vfxObj = UnityEngine.GameObject.Instantiate(_vfxObj);
				_vfxObj.transform.parent = this._textureBattleResult.transform;
				_vfxObj.transform.localPosition = Vector3.zero;
				_vfxObj.transform.localScale = Vector3.one;
			}
		}
	}

	private void DeleteVFX()
	{
		// Destroying the instance and nulling the field lets SetVFX run again on the next show
		// without leaving an earlier effect behind.
		_vfxName = string.Empty;
		if (_vfxObj != null)
		{
			UnityEngine.GameObject.Destroy(_vfxObj);
			_vfxObj = null;
		}
	}
	#endregion
}
