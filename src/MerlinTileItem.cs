/*
 * Displays one mine tile of a paged grid, along with its circle menu of actions. SetData binds the
 * page, index, mine data and click callback, colors the state marker by owner and chooses which
 * menu case is visible; a null mine means an empty tile. OnSecondTick refreshes the remaining
 * gather time, and OnClicked passes the tile to its callback. The menu buttons open profile or
 * info dialogs, or a march dialog whose confirmation sends gather or PvP requests tagged with Page
 * and Index.
 */
using System;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class MerlinTileItem : MonoBehaviour
{
    [SerializeField] private UITexture _textureMine;
    [SerializeField] private UILabel _labelLevel;
    [SerializeField] private GameObject _rootState;
    [SerializeField] private UISprite _stateColor;
    [SerializeField] private GameObject _rootTagEnemy;
    [SerializeField] private GameObject _rootMenu;
    [SerializeField] private GameObject _rootMenuCaseFriend;
    [SerializeField] private GameObject _rootMenuCaseEnemy;
    [SerializeField] private GameObject _rootMenuCaseEmpty;
    [SerializeField] private GameObject _rootMenuCaseMyInfo;
    [SerializeField] private GameObject _rootMenuOccupy;
    [SerializeField] private UILabel _labelPlayerName;
    [SerializeField] private UILabel _labelGatherInfo;
    [SerializeField] private UILabel _labelOccupy;
    /// <summary>
    /// _page and _index locate the tile in requests; the march callbacks read them when the march
    /// is confirmed, not when its dialog opens.
    /// </summary>
    private MerlinMineData _mineData;
    private Action<MerlinTileItem> _clickedCallback;
    private int _index;
    private int _page;
    public int Index { get { return _index; } }
    public int Page { get { return _page; } }

    protected void UpdateLeftGatherTime()
    {
        // Only occupied tiles have an end_time to count down from; an empty tile keeps the text
        // that SetData gave it.
        if (_mineData != null)
        {
            _labelGatherInfo.text = ScriptLocalization.GetWithPara("tower_mine_gathering_time_status", 
                new Dictionary<string, string>() { { "0", Utils.FormatTime(_mineData.end_time - NetServerTime.inst.ServerTimestamp) } });
        }
    }

    public void OnSecondTick()
    {
        UpdateLeftGatherTime();
    }

    public MerlinMineData MineData
    {
        get { return _mineData; }
    }

    /// <summary>
    /// State marker colors: playerColor marks the player's own mine, allyColor the same alliance
    /// and enemyColor every other owner.
    /// </summary>
    private static Color playerColor = new Color(0f, 0.8156863f, 0.02745098f, 1f);
    private static Color enemyColor = new Color(0.7921569f, 0.14509805f, 0.14509805f, 1f);
    private static Color allyColor = Utils.GetColorFromHex(0x00adff);

    /// <summary>
    /// Remembers the last mine image path so the texture is rebuilt only when the floor's image
    /// changes.
    /// </summary>
    private string _previousImagePath = string.Empty;
    public void SetData(MerlinMineData mineData, int page, int index, Action<MerlinTileItem> clickedCallback)
    {
        // Any open menu is closed first, because the menu cases below are about to change.
        CloseCircleMenu();
        _page = page;
        _index = index;
        _mineData = mineData;
        _clickedCallback = clickedCallback;

        UserMerlinTowerData towerData = MerlinTowerPayload.Instance.UserData;
        MagicTowerMainInfo towerInfo = towerData.CurrentTowerMainInfo;

        if (towerInfo != null)
        {
            _labelLevel.text = towerInfo.MineLevel.ToString();

            if (_previousImagePath != towerInfo.MineImagePath)
            {
                BuilderFactory.Instance.HandyBuild(_textureMine, towerInfo.MineImagePath, null);
                _previousImagePath = towerInfo.MineImagePath;
            }
        }
        // All menu cases are cleared before one is chosen, so a reused tile never shows two at
        // once.
        _rootMenuCaseEmpty.SetActive(false);
        _rootMenuCaseFriend.SetActive(false);
        _rootMenuCaseEnemy.SetActive(false);
        _rootMenuCaseMyInfo.SetActive(false);

        if (_mineData != null)
        {
            _rootState.SetActive(true); 
            _rootTagEnemy.SetActive(false);
            _rootMenuOccupy.SetActive(true);

            if (PlayerData.inst.uid == mineData.uid)
            {
                _stateColor.color = playerColor;
                _rootMenuCaseMyInfo.SetActive(true);
            }
            else if (PlayerData.inst.allianceId != 0 && 
                     PlayerData.inst.allianceId == _mineData.alliance_id)
            {
                // Reaching here needs a nonzero alliance id, so two players with no alliance (both
                // 0) fall through to the enemy case.
                _stateColor.color = allyColor;
                _rootMenuCaseFriend.SetActive(true);
            }
            else
            {
                _stateColor.color = enemyColor;
                _rootTagEnemy.SetActive(true);
                _rootMenuCaseEnemy.SetActive(true);
            }

            string tag = string.Empty;

            if (!string.IsNullOrEmpty(mineData.tag))
            {
                tag = string.Format("({0})", mineData.tag);
            }

            // A mine from another world id has its name wrapped in NGUI color markup; for example,
            // tag T, name N and world 12 give "(T)N.K12", with the markup or without it.
            if (mineData.world_id != PlayerData.inst.userData.world_id)
            {
                _labelPlayerName.text = string.Format("[ff0000]{0}{1}.K{2}[-]", tag,mineData.name, mineData.world_id);
            }
            else
            {
                _labelPlayerName.text = string.Format("{0}{1}.K{2}", tag,mineData.name, mineData.world_id);
            }
            UpdateLeftGatherTime();
        }
        else
        {
            _rootState.SetActive(false);
            _rootMenuCaseEmpty.SetActive(true);
            _rootMenuOccupy.SetActive(false);
            _labelOccupy.text = Utils.XLAT("kingdom_tile_occupy");

            // An empty tile shows the floor's full gather time when towerInfo is available.
            if (towerInfo != null)
            {
                _labelGatherInfo.text = ScriptLocalization.Get("tower_mine_start_gathering_status") + 
                    Utils.FormatTime(towerInfo.GratherTime);
            }
        }
    }

    public void OnClicked()
    {
        AudioManager.Instance.StopAndPlaySound("sfx_rural_click_mine");
        Logger.Log("OnClicked");
        if (_clickedCallback != null)
        {
            _clickedCallback(this);
        }
    }

    public void ShowCircleMenu()
    {
        // The menu starts at scale zero and grows to full size over 0.1 seconds via iTween.
        _rootMenu.gameObject.SetActive(true);
        _rootMenu.transform.localScale = Vector3.zero;
        iTween.ScaleTo(_rootMenu.gameObject, Vector3.one, 0.1f);
    }

    public void CloseCircleMenu()
    {
        _rootMenu.gameObject.SetActive(false);
    }

    #region Mine Options
    public void OnButtonViewClicked()
    {
        Logger.Log("OnButtonViewClicked");
        CloseCircleMenu();

        if (_mineData != null)
        {
            UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlgDetail",
                    new PlayerProfileDlgDetail.Parameter()
                    {
                        uid = _mineData.uid
                    });
        }
    }

    public void OnButtonOccupyClicked()
    {
        Logger.Log("OnButtonOccupyClicked");
        // Only one mine job is allowed at a time, and the menu stays open when this toast shows.
        if (MerlinTowerPayload.Instance.UserData.mineJobId != 0)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_mine_occupy_only_one"), null, 3f);
            return;
        }
        CloseCircleMenu();
        MagicTowerMainInfo currentTowerInfo = MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo;
        if (currentTowerInfo == null)
        {
            return;
        }
        MerlinTowerOreMarchAllocDlg.Parameter parameter = new MerlinTowerOreMarchAllocDlg.Parameter();
        parameter.desTroopCount = 1000;
        parameter.maxTime = 10000;
        parameter.remainTime = NetServerTime.inst.ServerTimestamp + 360000;
        parameter.speed = 100;
        parameter.isRally = false;
        parameter.marchType = MarchAllocDlg.MarchType.gather;
        // With novice protection above 0, the gather request is sent directly; otherwise an
        // ignorable confirmation box must be accepted first, and its confirm button sends the same
        // request.
        parameter.confirmCallback = (troops, withDragon) =>
            {
                if(currentTowerInfo.NoviceProtection>0)
                {
                    MerlinTowerPayload.Instance.SendGatherRequest(troops, withDragon, Page, Index);
                }
                else
                {
                    IgnorableMessageBoxPopup.Parameter pp = new IgnorableMessageBoxPopup.Parameter();
                    pp.key = "MerlinTower_Occupy";
                    pp.titleString = Utils.XLAT("tower_crystal_mines_occupy_confirm_name");
                    pp.contentString = ScriptLocalization.Get("tower_mine_gathering_no_reset_description");
                    pp.leftLabelString = Utils.XLAT("id_uppercase_confirm");
                    pp.rightLabelString = Utils.XLAT("id_uppercase_cancel");
                    pp.onLeftBtnClick = () =>
                        {
                            MerlinTowerPayload.Instance.SendGatherRequest(troops, withDragon, Page, Index);
                        };
                    pp.inverseButtonPosition = true;
                    UIManager.inst.OpenIgnorableMessageBox(pp);
                }
            };

        UIManager.inst.OpenDlg("MerlinTower/MerlinTowerOreMarchAllocDlg",
            parameter,
            true, true, true);
    }

    public void OnButtonAttackClicked()
    {
        Logger.Log("OnButtonAttackClicked");
        // Checks run in order: novice protection, then an existing mine job, then cooldown; during
        // cooldown the tap calls ClearCDTime instead of opening the march dialog.
        if (MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo.NoviceProtection > 0)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_tower_protected_mines_cant_attack"), null, 3f);
            return;
        }
        if(MerlinTowerPayload.Instance.UserData.mineJobId != 0)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_mine_occupy_only_one"), null, 3f);
            return;
        }
        if (MerlinTowerPayload.Instance.UserData.IsInCd)
        {
            MerlinTowerPayload.Instance.ClearCDTime();
        }
        else
        {
            CloseCircleMenu();
            MerlinTowerOreMarchAllocDlg.Parameter parameter = new MerlinTowerOreMarchAllocDlg.Parameter();
            parameter.desTroopCount = 1000;
            parameter.maxTime = 10000;
            parameter.remainTime = NetServerTime.inst.ServerTimestamp + 360000;
            parameter.speed = 100;
            parameter.isRally = false;
            parameter.marchType = MarchAllocDlg.MarchType.gather;
            parameter.confirmCallback = (troops, withDragon) =>
                {
                    // The defender uid is read from _mineData at confirm time, so the tile's data
                    // at that moment decides who is attacked.
                    MerlinTowerPayload.Instance.SendPvPBattleRequest(troops, withDragon, Page, Index, _mineData.uid);
                };
            UIManager.inst.OpenDlg("MerlinTower/MerlinTowerOreMarchAllocDlg",
                                   parameter,
                                   true, true, true);
        }
    }

    public void OnButtonMyInfoClicked()
    {
        CloseCircleMenu();

        // An empty tile opens nothing here.
        if (_mineData != null)
        {
            UIManager.inst.OpenDlg("MerlinTowerResourceInfoDlg",
                new MerlinTowerResourceInfoDlg.Parameter()
                {
                    mineData = _mineData
                });
        }
    }
    #endregion
}
