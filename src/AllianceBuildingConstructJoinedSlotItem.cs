/*
 * Renders one march that has joined an alliance building as a row: owner name and portrait, troop
 * count, dragon icons, a recall or send-home button and a super-defense leader marker. SetData
 * loads the march and its owner from the DB managers, then runs each refresh step, all keyed by
 * the stored march id and AC flag. The button, label and leader states compare the march owner and
 * its alliance with the local player and with the alliance of PVPSystem's selected tile.
 * OnClickHandler expands or collapses the row and, after a short delay, resizes the background and
 * reports back through OnOpenCallBackDelegate.
 */
using System;
using I2.Loc;
using UI;
using UnityEngine;

public class AllianceBuildingConstructJoinedSlotItem : MonoBehaviour
{
    public UITexture playerIcon;

    public UILabel playerName;

    public UILabel troopsCount;

    public UIButton speedUpBt;

    public UILabel btnsts;

    public UILabel tip;

    public UILabel leaderBenefit;

    public UISprite dragonIcon;

    public UISprite dragonPhantomIcon;

    public GameObject noDragon;

    public GameObject OpenContent;

    public UISprite normalBg;

    public UISprite arrow;

    public DragonUIInfo dragonInfo;

    public MarchTroopsUIInfo marchInfo;

    public UITable childContainer;

    /// <summary>
    /// Id of the march shown; OnClickHandler ignores clicks while it is zero or negative, which it
    /// is until SetData runs.
    /// </summary>
    private long march_id;

    private bool isOpen;

    public Action OnOpenCallBackDelegate;

    public GameObject leaderFlag;

    public GameObject buttonAddTroops;

    /// <summary>
    /// Passed to every SuperDefendPayload, send-home and add-troops call, and selects the AC rules
    /// for labels and buttons.
    /// </summary>
    private bool _isAcMarch;

    private Color _playerNameOriginColor;

    /// <summary>
    /// True until the first expansion; the first open sizes the background to the exact content
    /// bounds, later opens add 80.
    /// </summary>
    private bool _firstTime = true;

    /// <summary>
    /// A missing march leaves every label untouched, and a missing owner stops after the troop
    /// count, so icon, troops, dragon and button states keep their previous state.
    /// </summary>
    public void SetData(long march_id, bool isAcMarch = false)
    {
        this.march_id = march_id;
        _isAcMarch = isAcMarch;
        // Grey that UpdateLabelState restores whenever the name should not be red.
        _playerNameOriginColor = new Color(0.8039216f, 0.8039216f, 0.8039216f, 1f);
        DB.MarchData marchData = DB.DBManager.inst.DB_March.Get(march_id);
        if (marchData == null)
        {
            return;
        }
        troopsCount.text = marchData.troopsInfo.totalCount.ToString();
        DB.UserData userData = DB.DBManager.inst.DB_User.Get(marchData.ownerUid);
        if (userData == null)
        {
            return;
        }
        playerName.text = userData.userName;
        string portraitIconPath = DB.UserData.GetPortraitIconPath(userData.portrait);
        CustomIconLoader.Instance.requestCustomIcon(playerIcon, portraitIconPath, userData.Icon, false);
        LordTitlePayload.Instance.ApplyUserAvator(playerIcon, userData.LordTitle, 1);
        RefreshTroops();
        RefreshDragon();
        childContainer.repositionNow = true;
        childContainer.Reposition();
        UpdateCallBackBtnState();
        UpdateLabelState();
        CheckLeader();
        UpdateAddTroopsBtnState();
    }

    private void ShowLeaderFlag()
    {
        if (leaderFlag != null)
        {
            leaderFlag.gameObject.SetActive(true);
        }
    }

    private void HideLeaderFlag()
    {
        if (leaderFlag != null)
        {
            leaderFlag.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Always hides the flag first, so a march that is not the leader ends with no flag while its
    /// tip and benefit labels stay as they were. For the leader, while defense time remains, flag
    /// and benefit show and the tip hides; once time runs out the benefit hides and the tip shows
    /// only for an AC march or when the player's alliance owns the selected tile.
    /// </summary>
    public void CheckLeader()
    {
        HideLeaderFlag();
        if (SuperDefendPayload.Instance.IsLeader(march_id, _isAcMarch))
        {
            if (SuperDefendPayload.Instance.LeftTime > 0)
            {
                ShowLeaderFlag();
                if (null != leaderBenefit)
                {
                    leaderBenefit.gameObject.SetActive(true);
                    leaderBenefit.text = Utils.XLAT("march_mega_rally_leader_benefits_description");
                }

                tip.gameObject.SetActive(false);
            }
            else
            {
                if (null != leaderBenefit)
                {
                    leaderBenefit.gameObject.SetActive(false);
                }

                if (_isAcMarch)
                {
                    tip.gameObject.SetActive(true);
                }
                else
                {
                    TileData selectedTile = PVPSystem.Instance.Map.SelectedTile;
                    long allianceID = selectedTile.AllianceID;
                    if (PlayerData.inst.allianceId == allianceID)
                    {
                        tip.gameObject.SetActive(true);
                    }
                    else
                    {
                        tip.gameObject.SetActive(false); 
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only AC marches are changed. The name turns red when the march's alliance is neither the
    /// tile's nor the player's: tile 10, player 10, march 20 gives red; march 10 keeps grey. The
    /// tip shows the defending text when the march belongs to the tile's alliance and the other
    /// text otherwise.
    /// </summary>
    private void UpdateLabelState()
    {
        DB.MarchData marchData = DB.DBManager.inst.DB_March.Get(march_id);
        if (marchData == null)
        {
            return;
        }
        TileData selectedTile = PVPSystem.Instance.Map.SelectedTile;
        long allianceID = selectedTile.AllianceID;
        if (_isAcMarch)
        {
            if (marchData.ownerAllianceId != allianceID && marchData.ownerAllianceId != PlayerData.inst.allianceId)
            {
                playerName.color = Color.red;
            }
            else
            {
                playerName.color = _playerNameOriginColor;
            }
            if (marchData.ownerAllianceId == allianceID)
            {
                tip.text = Utils.XLAT("timer_bar_defending_mineral");
            }
            else
            {
                tip.text = Utils.XLAT("timer_bar_looping_mineral");
            }
            NGUITools.SetActive(tip.gameObject, true);
        }
    }

    /// <summary>
    /// Hidden first so an early return leaves it off; shown only for an AC march the local player
    /// owns inside the player's own alliance.
    /// </summary>
    private void UpdateAddTroopsBtnState()
    {
        NGUITools.SetActive(buttonAddTroops, false);
        DB.MarchData marchData = DB.DBManager.inst.DB_March.Get(march_id);
        if (marchData == null)
        {
            return;
        }

        if (marchData.ownerAllianceId == PlayerData.inst.allianceId && marchData.ownerUid == PlayerData.inst.uid)
        {
            NGUITools.SetActive(buttonAddTroops, _isAcMarch);
        }
        else
        {
            NGUITools.SetActive(buttonAddTroops, false);
        }
    }

    /// <summary>
    /// Sets the button text, enabled state and visibility; it hides the button in several branches
    /// but never shows it again.
    /// </summary>
    private void UpdateCallBackBtnState()
    {
        long myTitle = 0L;
        long ownerTitle = 0L;
        DB.AllianceData allianceData = PlayerData.inst.allianceData;
        DB.MarchData marchData = DB.DBManager.inst.DB_March.Get(march_id);
        if (marchData == null)
        {
            return;
        }
        TileData selectedTile = PVPSystem.Instance.Map.SelectedTile;
        long allianceID = selectedTile.AllianceID;
        // Runs when the player has no alliance, the march is from another alliance, or the tile
        // belongs to another alliance: own marches get the recall text, other AC marches the
        // send-back text, anything else hides the button.
        if (allianceData == null || marchData.ownerAllianceId != allianceData.allianceId || allianceID != allianceData.allianceId)
        {
            if (marchData.ownerUid == PlayerData.inst.uid)
            {
                btnsts.text = ScriptLocalization.Get("march_callback", true);
            }
            else if (_isAcMarch && marchData.ownerUid != PlayerData.inst.uid)
            {
                btnsts.text = ScriptLocalization.Get("watchtower_march_send_back_reinforcements_button", true);
            }
            else
            {
                NGUITools.SetActive(speedUpBt.gameObject, false);
            }
        }
        if (allianceData != null && allianceID == allianceData.allianceId && marchData.ownerAllianceId != allianceData.allianceId)
        {
            btnsts.text = ScriptLocalization.Get("watchtower_march_send_back_reinforcements_button", true);
        }
        // Titles stay 0 when the player has no alliance or a uid is not in its member list.
        if (allianceData != null)
        {
            DB.AllianceMemberData myMember = allianceData.members.Get(PlayerData.inst.uid);
            if (myMember != null)
            {
                myTitle = myMember.title;
            }
            DB.AllianceMemberData ownerMember = allianceData.members.Get(marchData.ownerUid);
            if (ownerMember != null)
            {
                ownerTitle = ownerMember.title;
            }
        }
        // Title 5 or above may act on any march; title 4 only when the owner ranks lower (owner
        // title 3 enables, 4 disables); lower titles only on their own marches.
        if (5L <= myTitle)
        {
            speedUpBt.isEnabled = true;
        }
        else if (myTitle == 4L)
        {
            if (ownerTitle < myTitle)
            {
                speedUpBt.isEnabled = true;
            }
            else
            {
                speedUpBt.isEnabled = false;
            }
        }
        else if (marchData.ownerUid == PlayerData.inst.uid)
        {
            speedUpBt.isEnabled = true;
        }
        else
        {
            speedUpBt.isEnabled = false;
        }
        // Overrides the rank result: the owner can always recall, and a march from outside the
        // player's alliance is always disabled.
        if (marchData.ownerUid == PlayerData.inst.uid)
        {
            speedUpBt.isEnabled = true;
        }
        else if (marchData.ownerAllianceId != PlayerData.inst.allianceId)
        {
            speedUpBt.isEnabled = false;
        }
        DB.AllianceSuperMineData superMineData = selectedTile.SuperMineData;
        // An enabled button reads recall for the owner and send-back for others, but is hidden for
        // others once the tile's super mine is COMPLETE; a disabled button is hidden outright.
        if (speedUpBt.isEnabled)
        {
            if (marchData.ownerUid == PlayerData.inst.uid)
            {
                btnsts.text = ScriptLocalization.Get("march_callback", true);
            }
            else
            {
                btnsts.text = ScriptLocalization.Get("watchtower_march_send_back_reinforcements_button", true);
            }
            if (marchData.ownerUid != PlayerData.inst.uid && superMineData != null && superMineData.CurrentState == DB.AllianceSuperMineData.State.COMPLETE)
            {
                NGUITools.SetActive(speedUpBt.gameObject, false);
            }
        }
        else
        {
            NGUITools.SetActive(speedUpBt.gameObject, false);
        }
    }


    public bool IsOpen
    {
        get
        {
            return isOpen;
        }
        set
        {
            // The arrow turns only on a real change: -90 degrees on Z when open, zero when closed.
            if (isOpen != value)
            {
                isOpen = value;
                if (isOpen)
                {
                    arrow.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
                    return;
                }
                arrow.transform.localEulerAngles = Vector3.zero;
            }
        }
    }

    public void OnClickHandler()
    {
        if (march_id <= 0L)
        {
            return;
        }
        IsOpen = !IsOpen;
        NGUITools.SetActive(OpenContent, IsOpen);
        NGUITools.SetActive(normalBg.gameObject, false);
        DB.MarchData marchData = DB.DBManager.inst.DB_March.Get(march_id);
        // The 0.01 second delay lets the toggled content settle before its bounds are measured;
        // the background stays hidden until then.
        Utils.ExecuteInSecs(0.01f, delegate
        {
            if (!IsOpen)
            {
                // Collapsed height is fixed at 255; open height comes from this row's measured
                // widget bounds.
                normalBg.height = 255;
            }
            else
            {
                Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(base.transform, false);
                if (_firstTime)
                {
                    _firstTime = false;
                    normalBg.height = (int)bounds.size.y;
                }
                else
                {
                    normalBg.height = (int)bounds.size.y + 80;
                }
            }
            NGUITools.SetActive(normalBg.gameObject, true);
            normalBg.ResizeCollider();
            // After resizing, the colliders and child table are updated and the container is told
            // so it can lay out all rows again.
            NGUITools.AddWidgetCollider(base.transform.parent.gameObject);
            childContainer.Reposition();
            if (OnOpenCallBackDelegate != null)
            {
                OnOpenCallBackDelegate();
            }
        });
    }

    private void RefreshTroops()
    {
        marchInfo.SetData(march_id);
    }

    private void RefreshDragon()
    {
        // Reached from SetData only after the march lookup succeeded. Real and phantom dragon
        // icons follow the march's dragon flags; noDragon shows when it carries none.
        DB.MarchData march = DB.DBManager.inst.DB_March.Get(march_id);
        string dragonPrefix = "attack";
        NGUITools.SetActive(dragonIcon.gameObject, march.HasRealDragon());
        NGUITools.SetActive(dragonPhantomIcon.gameObject, march.HasPhantomDragon());
        NGUITools.SetActive(noDragon, !march.withDragon);
        // Fixed to false, so the detailed dragon panel stays hidden and SetDragon does not run.
        bool showDragonInfo = false;
        NGUITools.SetActive(dragonInfo.gameObject, showDragonInfo);
        if (showDragonInfo)
        {
            dragonInfo.SetDragon(march.dragonId, dragonPrefix, (int)march.dragon.tendency, march.dragon.level, march.dragon.phantomEndTime);
        }
    }

    /// <summary>
    /// The owner recalls directly. For another player's march the troops are sent home from the
    /// selected building: a fortress has its own call, other buildings pass an id from the tile
    /// data, which stays 0 for an unlisted tile type.
    /// </summary>
    public void RecallMarch()
    {
        DB.MarchData marchData = DB.DBManager.inst.DB_March.Get(march_id);
        if (marchData == null)
        {
            return;
        }
        if (marchData.ownerUid == PlayerData.inst.uid)
        {
            GameEngine.Instance.marchSystem.Recall(march_id);
        }
        else
        {
            TileData selectedTile = PVPSystem.Instance.Map.SelectedTile;
            if (selectedTile.TileType == TileType.AllianceFortress)
            {
                GameEngine.Instance.marchSystem.SendFortressTroopHome(selectedTile.FortressData.fortressId, selectedTile.BuildingAllianceID, marchData.ownerUid, _isAcMarch, null);
            }
            else
            {
                long buildingid = 0L;
                if (selectedTile.TileType == TileType.AllianceWarehouse)
                {
                    buildingid = selectedTile.WareHouseData.WarehouseId;
                }
                else if (selectedTile.TileType == TileType.AllianceSuperMine)
                {
                    buildingid = selectedTile.SuperMineData.SuperMineId;
                }
                else if (selectedTile.TileType == TileType.AllianceHospital)
                {
                    buildingid = selectedTile.HospitalData.BuildingID;
                }
                else if (selectedTile.TileType == TileType.AllianceTemple)
                {
                    buildingid = selectedTile.TempleData.templeId;
                }
                // While super defense time remains and this march leads, a confirmation popup
                // appears with the owner name as parameter "0"; the send-home call then runs only
                // from the yes callback.
                if (SuperDefendPayload.Instance.LeftTime > 0 && SuperDefendPayload.Instance.IsLeader(march_id, false))
                {
                    MessageBoxWith2Buttons.Parameter parameter = new MessageBoxWith2Buttons.Parameter();
                    parameter.title = Utils.XLAT("watchtower_march_send_back_reinforcements_button");
                    System.Collections.Generic.Dictionary<string, string> para = new System.Collections.Generic.Dictionary<string, string>();
                    para.Add("0", marchData.ownerUserName);
                    string content = ScriptLocalization.GetWithPara("march_mega_defense_return_warning_description", para, true);
                    parameter.content = content;
                    parameter.yes = Utils.XLAT("id_uppercase_confirm");
                    parameter.no = Utils.XLAT("id_uppercase_cancel");
                    parameter.yesCallback = delegate
                    {
                        GameEngine.Instance.marchSystem.SendAllianceBuildingTroopHome(selectedTile.TileType, buildingid, selectedTile.BuildingAllianceID, marchData.ownerUid, _isAcMarch, null);
                    };
                    UIManager.inst.OpenPopup("MessageBoxWith2Buttons", parameter);
                    return;
                }
                GameEngine.Instance.marchSystem.SendAllianceBuildingTroopHome(selectedTile.TileType, buildingid, selectedTile.BuildingAllianceID, marchData.ownerUid, _isAcMarch, null);
            }
        }
    }

    /// <summary>
    /// Only fortress and temple tiles take more troops; other tile types do nothing.
    /// </summary>
    public void AddTroops()
    {
        TileData selectedTile = PVPSystem.Instance.Map.SelectedTile;
        if (selectedTile.TileType == TileType.AllianceFortress)
        {
            PVPSystem.Instance.Controller.AddAllianceFortressTroop(_isAcMarch);
            return;
        }

        if (selectedTile.TileType == TileType.AllianceTemple)
            PVPSystem.Instance.Controller.AddAllianceTempleTroop(_isAcMarch);
    }

    /// <summary>
    /// Drops the open callback so this row no longer calls into the container that set it.
    /// </summary>
    public void Clear()
    {
        this.OnOpenCallBackDelegate = null;
    }
}
