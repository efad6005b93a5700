/*
 * Drives the tower floor screen, which shows the current floor, the mine entrance, the coin count,
 * the player's troop capacity and, when the floor has a monster, a 3D model placed over a UI
 * anchor. OnShow refreshes everything and subscribes to item changes, the per-second tick, the
 * challenge and climb observers and the benefit purchase event. OnHide removes those same handlers
 * and destroys the model. Request callbacks only set flags, and Update acts on them on the next
 * frame, so UpdateUI runs before ShowBattleResult reads the payload's battle result and opens the
 * attack show popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class MerlinFloorHud : Dialog
{
    [SerializeField] private MerlinTowerSystem _merlinTowerSystem;
    [SerializeField] private UILabel _labelMineLevel;
    [SerializeField] private UILabel _labelFloorNumber;
    [SerializeField] private UIButton _buttonViewBenefit;
    [SerializeField] private UIButton _buttonBuyBenefit;
    [SerializeField] private GameObject _rootGoUpstair;
    [SerializeField] private GameObject _rootEnterKingdom;
    [SerializeField] private UIButton _buttonAttack;
    [SerializeField] private GameObject _rootMonster;
    [SerializeField] private Transform _transformMonsterInUI;
    [SerializeField] private Transform _transformMonster;
    /// <summary>
    /// Distance in world units along the monster camera's ray at which UpdateMonster places the
    /// model; 10 by default.
    /// </summary>
    [SerializeField] private float _monsterDistance = 10f;
    [SerializeField] private Camera _monsterCamera;
    [SerializeField] private Camera _uiCamera;
    [SerializeField] private UILabel _labelCurrencyCount;
    [SerializeField] private GameObject _redTip;
    [SerializeField] private MerlinFloorAnimation _floorAnimation;
    [SerializeField] private UITexture _playerIcon;
    [SerializeField] private UILabel _totalTroop;
    [SerializeField] private UILabel _troopPercent;
    [SerializeField] private UISlider _slider;

    /// <summary>
    /// Set from request callbacks and consumed in Update, so the work runs on the main loop at most
    /// once per frame however many responses arrive before it.
    /// </summary>
    private bool _uiDirty;
    private bool _needShowBattleReuslt;

    /// <summary>
    /// Filled by ShowBattleResult from the battle result; troops, monsterName, _isWin and
    /// _warReportDetail feed the attack show popup's parameters.
    /// </summary>
    private System.Collections.Hashtable troops;
    private long monsterId;
    private string monsterName;
    private MagicTowerMonsterInfo monsterInfo;
    private System.Collections.Hashtable _warReportDetail;
    private bool _isWin;
    /// <summary>
    /// Looked up from MerlinTowerPayload on every access, so nothing here holds its own reference
    /// to the user data.
    /// </summary>
    private UserMerlinTowerData TowerData
    {
        get { return MerlinTowerPayload.Instance.UserData; }
    }

    #region FuncMethod
    protected void Update()
    {
        // Each flag is cleared before its work runs, so anything that sets it again during the
        // call schedules one more run on the next frame.
        if (_uiDirty)
        {
            _uiDirty = false;
            UpdateUI();
        }

        // Checked after the UI refresh, so when a challenge succeeds the floor view is rebuilt
        // before the battle popup opens.
        if (_needShowBattleReuslt)
        {
            _needShowBattleReuslt = false;
            ShowBattleResult();
        }
    }
    /// <summary>
    /// Last portrait and icon sent to the loader; UpdatePlayerPortrait compares against them and
    /// requests a new icon only when either value changes.
    /// </summary>
    long _LastPortrait = -1;
    String _LastIcon = string.Empty;

    void UpdatePlayerPortrait()
    {
        if(_LastPortrait != PlayerData.inst.userData.portrait  || _LastIcon!= PlayerData.inst.userData.Icon)
        {
            CustomIconLoader.Instance.requestCustomIcon(_playerIcon,PlayerData.inst.userData.PortraitIconPath,PlayerData.inst.userData.Icon);
            _LastPortrait = PlayerData.inst.userData.portrait;
            _LastIcon = PlayerData.inst.userData.Icon;
        }
    }

    void UpdatePlayerInfo()
    {
        UpdatePlayerPortrait();
        _totalTroop.text = string.Format("{0}/{1}",TowerData.capacity.ToString(),TowerData.maxCapacity.ToString());
        // Capacity over max capacity as a fraction: 750 of 1000 gives 0.75 on the slider and 75%
        // on the label, and 1 of 3 rounds to 33.33%.
        float percent = TowerData.capacity * 1f / TowerData.maxCapacity;
        _slider.value = percent;
        double p = System.Math.Round(percent * 100, 2);
        _troopPercent.text = string.Format("{0}%",p);
    }

    public void OnPlayerInfoClicked()
    {
        UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlg");
    }

    protected void ShowBattleResult()
    {
        // A null result does nothing; otherwise each key is copied only when present and non-null,
        // and then ShowAnimation opens the popup with whatever the fields hold.
        System.Collections.Hashtable battleResult = MerlinTowerPayload.Instance.BattleResult;

        if (battleResult != null)
        {
            if (battleResult.ContainsKey("start_troops") && battleResult["start_troops"] != null)
            {
                var troop = battleResult["start_troops"] as System.Collections.Hashtable;
                troops = troop;
            }
            if (battleResult.ContainsKey("defender_id") && battleResult["defender_id"] != null)
            {
                var id = Utils.TryParseLong(battleResult, "defender_id");
                monsterId = id;
                monsterInfo = ConfigManager.inst.DB_MagicTowerMonster.GetData(id);
            }
            if (battleResult.ContainsKey("defender_name") && battleResult["defender_name"] != null)
            {
                var name = battleResult["defender_name"].ToString();
                monsterName = name;
            }
            if (battleResult.ContainsKey("win") && battleResult["win"] != null)
            {
                // Parses the value's string form, so a boolean true ("True") parses; a value that
                // fails to parse leaves _isWin false.
                bool.TryParse(battleResult["win"].ToString(), out _isWin);
            }
            if(battleResult.ContainsKey("detail") && battleResult["detail"]!= null)
            {
                _warReportDetail = battleResult["detail"] as System.Collections.Hashtable;
            }
            ShowAnimation();
        }
    }

    private void ShowAnimation()
    {
        UIManager.inst.BackToPreDlg(null, null);
        // With no dragon data the popup gets a null dragon; otherwise level and tendency are
        // copied into a new DragonInfo.
        DragonData _data = PlayerData.inst.dragonData;
        long level = 0;
        if(_data!= null)
        {
            level = _data.Level;
        }

        MerlinTowerAttackShowPara _animData = new MerlinTowerAttackShowPara()
        {
            dragon = _data == null? null : new DB.DragonInfo{ level = level, tendency = _data.tendency},
            targetName = monsterName,
            troops = troops
        };
        UIManager.inst.OpenPopup("MerlinTower/MerlinTowerAttackShowPopup",
            new MerlinTowerAttackShowPopup.Parameter()
            {
                para = _animData,
                towerData = TowerData,
                isWin = _isWin,
                warReportData = _warReportDetail
            });
        UpdatePlayerInfo();
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        Logger.Log("MerlinFloorHud::OnShow");
        base.OnShow(orgParam);
        // Pending flags are cleared so nothing left over from an earlier showing runs on the first
        // Update, then the view is refreshed directly.
        _uiDirty = false;
        _needShowBattleReuslt = false;
        UpdateUI();
        UpdatePlayerInfo();
        // Each subscription here has a matching removal in OnHide; adding one without the other
        // leaves a handler on a shared singleton after hiding, or attaches it twice on the next
        // show.
        DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;
        Oscillator.Instance.secondEvent += OnSecondEvent;
        RequestManager.inst.AddObserver("magicTower:challengeTower", OnChallengeResponse);
        RequestManager.inst.AddObserver("magicTower:climbTower", OnClimbTowerResponse);
        MerlinTowerPayload.Instance.onBoughtCompleteResponse += OnBuyBenefitCompleteResponse;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        Logger.Log("MerlinFloorHud::OnHide");
        base.OnHide(orgParam);
        // The monster model is destroyed on hide; UpdateUI rebuilds it on the next OnShow.
        DestoryCurrentMonster();
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
        // Oscillator is unsubscribed only when it reports itself available, while the other
        // sources are removed unconditionally.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEvent;
        }
        RequestManager.inst.RemoveObserver("magicTower:challengeTower", OnChallengeResponse);
        RequestManager.inst.RemoveObserver("magicTower:climbTower", OnClimbTowerResponse);
        MerlinTowerPayload.Instance.onBoughtCompleteResponse -= OnBuyBenefitCompleteResponse;
    }

    private void OnSecondEvent(int serverTimestamp)
    {
        if (TowerData.CurrentTowerMainInfo != null)
        {
            int currentTowerLevel = TowerData.CurrentTowerMainInfo.Level;

            // With a monster still on the floor, the tip follows the previous floor: on floor 5
            // with a monster it checks floor 4, while on floor 1 it checks floor 1.
            if (TowerData.HasMonster && currentTowerLevel > 1)
            {
                SetRedTipDisplay(currentTowerLevel - 1);
            }
            else
            {
                SetRedTipDisplay(currentTowerLevel);
            }

            // Re-pinned every second so the mine label tracks the door position that
            // MerlinFloorAnimation reports.
            _labelMineLevel.transform.position = _floorAnimation.GetDoorPosition();
        }
    }

    private void SetRedTipDisplay(int level)
    {
        if (MerlinTowerPayload.Instance.CanShowTipInCurrentLevel(level))
        {
            _redTip.SetActive(true);
        }
        else
        {
            _redTip.SetActive(false);
        }
    }

    protected void OnChallengeResponse(string portType, bool result)
    {
        // Only successful challenges schedule the UI refresh and the battle result, which Update
        // picks up on the next frame.
        if (result)
        {
            _uiDirty = true;
            _needShowBattleReuslt = true;
        }
    }

    protected void OnItemDataChanged(long id)
    {
        // Any item change refreshes the coin count; the changed id is not checked.
        UpdateCurrencyCount();
    }

    protected void UpdateUI()
    {
        _floorAnimation.SetCurrentRoomData(TowerData);
        UpdateCurrencyCount();
        UpdateMonster();

        if (TowerData == null)
        {
            Logger.Error("No Tower Data In Merlin Tower Info");
            return;
        }

        MagicTowerMainInfo towerInfo = TowerData.CurrentTowerMainInfo;

        if (towerInfo != null)
        {
            // Localized with the floor level in placeholder "0"; the mine button label below uses
            // the mine level the same way.
            _labelFloorNumber.text = ScriptLocalization.GetWithPara("tower_floor_number_name", new Dictionary<string, string>() { { "0", towerInfo.Level.ToString() } });
            // Floor 1 hides the kingdom entrance, and the benefit buttons need floor 1 or higher.
            _rootEnterKingdom.SetActive(towerInfo.Level > 1);
            _buttonBuyBenefit.gameObject.SetActive(towerInfo.Level >= 1);
            _buttonViewBenefit.gameObject.SetActive(towerInfo.Level >= 1);
            _labelMineLevel.text = ScriptLocalization.GetWithPara("tower_enter_mines_button", 
                new Dictionary<string, string>() { { "0", towerInfo.MineLevel.ToString() } });
            _labelMineLevel.transform.position = _floorAnimation.GetDoorPosition();
        }
    }

    protected void UpdateCurrencyCount()
    {
        // The exchange shop opened by OnButtonExchangeShopClick uses this same coin item as its
        // currency.
        long value = ItemBag.Instance.GetItemCount("item_magic_tower_coin_1");
        _labelCurrencyCount.text = Utils.FormatThousands(value.ToString());
    }

    protected void DestoryCurrentMonster()
    {
        // Unity's Destroy is deferred to the end of the frame, so the children stay in place and
        // indexing up to childCount visits every one of them.
        for (int i = 0; i < _transformMonster.childCount; ++i)
        {
            Destroy(_transformMonster.GetChild(i).gameObject);
        }
        _rootMonster.SetActive(false);
    }

    protected void UpdateMonster()
    {
        if (TowerData.CurrentTowerMainInfo == null)
        {
            return;
        }

        // Any previous model is cleared first, so a refresh never stacks a second monster under
        // _transformMonster.
        DestoryCurrentMonster();

        string modelPath = TowerData.CurrentTowerMainInfo.ModelPath;
        // A monster is shown only when the data reports one and a model path is set; this same
        // value decides the attack and go-upstairs buttons below.
        bool dataValid = TowerData.HasMonster && !string.IsNullOrEmpty(modelPath);
        if (dataValid)
        {
            _rootMonster.SetActive(true);
            UnityEngine.Object monsterPrefab = AssetManager.Instance.Load(modelPath);
            if (monsterPrefab)
            {
                GameObject monsterObj = Instantiate(monsterPrefab) as GameObject;
                monsterObj.transform.SetParent(_transformMonster);
                monsterObj.transform.localPosition = Vector3.zero;
                monsterObj.transform.localScale = Vector3.one;
                monsterObj.transform.localRotation = Quaternion.identity;

                // 显示修改怪物位置的逻辑
                Vector3 vector = _uiCamera.WorldToScreenPoint(_transformMonsterInUI.position);
                // The UI anchor's screen point becomes a ray from the monster camera, and the
                // model sits _monsterDistance units along that ray, so it appears over the anchor
                // even though the two cameras differ.
                Vector3 direction = _monsterCamera.ScreenPointToRay(vector).direction;
                Vector3 position = _monsterCamera.transform.position + direction.normalized * _monsterDistance;
                _transformMonster.position = position;
                // The look target shares the model's height, so the model turns only around the
                // vertical axis to face the camera.
                _transformMonster.LookAt(new Vector3(_monsterCamera.transform.position.x, position.y, _monsterCamera.transform.position.z));

                // 设置怪物的动画
                monsterObj.AddComponent<MerlinMonsterAnimation>();

                // Gives the model and all of its children the parent's layer, so cameras that
                // filter by layer treat the model like its parent.
                NGUITools.SetLayer(monsterObj, _transformMonster.gameObject.layer);
            }
            else
            {
                Logger.Error("Monster prefab path error: ", monsterPrefab);
            }
        }
        else
        {
            _rootMonster.SetActive(false);
        }

        // The attack button needs a monster, and go-upstairs needs both no monster and a
        // configured next level, so on the top floor with no monster neither button shows.
        _buttonAttack.gameObject.SetActive(dataValid);
        var nextLevelData = ConfigManager.inst.DB_MagicTowerMain.GetDataWithLevel(TowerData.CurrentTowerMainInfo.Level+1);
        _rootGoUpstair.SetActive(!dataValid && nextLevelData != null);
    }

    public void OnButtonGoUpstairClicked()
    {
        Logger.Log("OnButtonGoUpstairClicked");
        // A missing next level means the top floor is reached; otherwise the request carries the
        // next level's internalId.
        var nextLevelData = ConfigManager.inst.DB_MagicTowerMain.GetDataWithLevel(TowerData.CurrentTowerMainInfo.Level+1);
        if (nextLevelData != null)
        {
            MerlinTowerPayload.Instance.SendClaimbTowerRequest(nextLevelData.internalId);
        }
        else
        {
            Logger.Log("already max level");
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_tower_already_scaled"), null, 3f);
        }
    }

    private void OnBuyBenefitCompleteResponse()
    {
        UpdatePlayerInfo();
    }

    public void OnClimbTowerResponse(string portType, bool result)
    {
        if (result)
        {
            // Both exits are hidden while the climb animation plays; the callback's UpdateUI sets
            // them again from the current data.
            _rootGoUpstair.SetActive(false);
            _rootEnterKingdom.SetActive(false);

            _floorAnimation.PlayAnimation(() =>
                {
                    // After the animation, a missing next level shows the already-scaled toast,
                    // and the floor view is rebuilt either way.
                    var nextLevelData = ConfigManager.inst.DB_MagicTowerMain.GetDataWithLevel(TowerData.CurrentTowerMainInfo.Level+1);
                    if(nextLevelData == null)
                    {
                        UIManager.inst.toast.Show(ScriptLocalization.Get("toast_tower_already_scaled"), null, 3f);

                    }
                    UpdateUI();
                });
        }
    }

    public void OnButtonEnterKingdomClicked()
    {
        Logger.Log("OnButtonEnterKingdomClicked");
        MagicTowerMainInfo towerInfo = MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo;
        // Without current floor data, no confirmation box opens.
        if (towerInfo == null)
        {
            return;
        }
        MessageBoxWith2Buttons.Parameter parameter = new MessageBoxWith2Buttons.Parameter();
        var title = ScriptLocalization.GetWithPara("tower_enter_mines_button",
            new Dictionary<string, string>() { { "0", towerInfo.MineLevel.ToString() } });
        // The description gets Speed times 3600, so a Speed of 5 gives 18000 before short
        // formatting.
        var content = ScriptLocalization.GetWithPara("tower_enter_mine_description", 
            new Dictionary<string, string>() { { "0", Utils.FormatShortThousands(towerInfo.Speed * 3600) } });
        parameter.title = title;
        parameter.content = content;
        parameter.yes = ScriptLocalization.Get("id_uppercase_yes");
        parameter.no = ScriptLocalization.Get("id_uppercase_no");
        parameter.yesCallback = OnConfirmEnterKingdom;
        parameter.noCallback = null;
        UIManager.inst.OpenPopup("MessageBoxWith2Buttons", parameter);
    }

    protected void OnConfirmEnterKingdom()
    {
        Logger.Log("OnConfirmEnterKingdom");
        // The kingdom switch and the cloud reveal run in the callback, after the cloud cover has
        // been shown.
        UIManager.inst.Cloud.CoverCloud(() =>
            {
                _merlinTowerSystem.EnterKingdom();
                UIManager.inst.Cloud.PokeCloud();
            });
    }

    public void OnButtonAttackClicked()
    {
        AudioManager.Instance.StopAndPlaySound("sfx_dragon_knight_battle_room");
        Logger.Log("OnButtonAttackClicked");
        // A towerId of 0 or below opens nothing, though the battle sound has already played.
        if (TowerData.towerId > 0)
        {
            MerlinTowerMarchAllocDlg.Parameter parameter = new MerlinTowerMarchAllocDlg.Parameter();

            parameter.towerId = TowerData.towerId;
            // The march dialog is given the tower's current capacity as its troop count.
            parameter.desTroopCount = MerlinTowerPayload.Instance.UserData.capacity;
            parameter.confirmCallback = OnMarchClick;
            parameter.marchType = MarchAllocDlg.MarchType.monsterAttack;
            parameter.isRally = false;
            UIManager.inst.OpenDlg("MerlinTower/MerlinTowerMarchAllocDlg",
                                   parameter, true, true, true);
        }
    }

    private void OnMarchClick(Hashtable troops, bool isWidthDragon)
    {
        // The request carries only the tower id; OnChallengeResponse, observed since OnShow,
        // drives what follows a successful reply.
        if (TowerData != null)
        {
            MerlinTowerPayload.Instance.SendChallengeTowerRequest(TowerData.towerId);
        }
    }
    #endregion

    #region EventMethod
    public void OnButtonSettingClicked()
    {
        Logger.Log("OnButtonSettingClicked");
        UIManager.inst.OpenPopup("MerlinTower/MerlinTowerSettingPopup", null);
    }

    public void OnButtonBuyBenefitClicked()
    {
        Logger.Log("OnButtonBuyBenefitClicked");
        MagicTowerMainInfo currentTower = TowerData.CurrentTowerMainInfo;

        if (currentTower != null)
        {
            MerlinTowerBuffStorePopup.Parameter param = new MerlinTowerBuffStorePopup.Parameter();
            param.layer = currentTower.Level;
            UIManager.inst.OpenPopup("MerlinTower/MerlinTowerBuffStorePopup", param);
        }
    }

    public void OnButtonViewBenefitClicked()
    {
        Logger.Log("OnButtonViewBenefitClicked");
        UIManager.inst.OpenPopup("MerlinTower/MerlinTowerViewBenefitsPopup", null);
    }

    public void OnButtonExchangeShopClick()
    {
        DungeonAncientStoreDialog.Parameter p = new DungeonAncientStoreDialog.Parameter();
        // The group and currency are passed to the shared store dialog, and the currency is the
        // coin that UpdateCurrencyCount displays.
        p.group = "magic_tower_shop";
        p.currency = "item_magic_tower_coin_1";
        UIManager.inst.OpenDlg("DragonKnight/DungeonAncientStoreDialog",p);
    }
    #endregion
}
