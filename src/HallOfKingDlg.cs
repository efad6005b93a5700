using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

/// <summary>
/// The king's chamber: the kings of the player's kingdom, latest reign first, with their reign
/// dates. The list is loaded from the server ("hall_of_king" rows) each time the dialog shows.
/// From here the kingdom's titles (and the king's gifts), its settings (name, flag, castle) and
/// its treasury open, and the king casts the king's skills (one button each, on a city the king
/// then picks on the map).
/// </summary>
public class HallOfKingDlg : Dialog
{
    public UILabel titleLabel;
    public UIScrollView scrollView;
    public UIGrid grid;
    /// <summary>One row per king; the template stays hidden and is cloned.</summary>
    public UILabel kingTemplate;
    public GameObject noKingTip;
    /// <summary>One button per king skill, shown to the king; the template stays hidden and is cloned.</summary>
    public UIButton kingSkillTemplate;

    private readonly List<GameObject> _rows = new List<GameObject>();
    private readonly List<GameObject> _skillRows = new List<GameObject>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        titleLabel.text = Utils.XLAT("id_kings_chamber");
        kingTemplate.gameObject.SetActive(false);
        kingSkillTemplate.gameObject.SetActive(false);
        UpdateUI();
        UpdateKingSkills();

        long worldId = PlayerData.inst.playerCityData.cityLocation.K;
        Hashtable postData = new Hashtable();
        postData["world_id"] = worldId;
        MessageHub.inst.GetPortByAction("king:loadHallOfKingData").SendRequest(postData, (bool ret, object data) =>
        {
            // The rows arrive through DBManager; the dialog may have closed meanwhile.
            if (ret && !_state.isStatesInvalid)
            {
                UpdateUI();
            }
        }, true);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearRows();
        for (int i = 0; i < _skillRows.Count; i++)
        {
            Destroy(_skillRows[i]);
        }
        _skillRows.Clear();
    }

    void UpdateUI()
    {
        ClearRows();

        long worldId = PlayerData.inst.playerCityData.cityLocation.K;
        List<HallOfKingData> kings = new List<HallOfKingData>();
        foreach (HallOfKingData king in DBManager.inst.DB_HallOfKing.Datas.Values)
        {
            if (king.WorldId == worldId)
            {
                kings.Add(king);
            }
        }
        kings.Sort((a, b) => b.StartTime.CompareTo(a.StartTime));

        for (int i = 0; i < kings.Count; i++)
        {
            GameObject go = NGUITools.AddChild(grid.gameObject, kingTemplate.gameObject);
            go.SetActive(true);
            // A reign still running has no end time yet.
            string end = kings[i].EndTime > 0 ? Utils.FormatTimeMMDDHHMMSS(kings[i].EndTime, "-") : string.Empty;
            go.GetComponent<UILabel>().text = string.Format("{0}. {1}  {2} ~ {3}", i + 1, kings[i].Name,
                Utils.FormatTimeMMDDHHMMSS(kings[i].StartTime, "-"), end);
            _rows.Add(go);
        }
        noKingTip.SetActive(kings.Count == 0);

        grid.repositionNow = true;
        grid.Reposition();
        scrollView.ResetPosition();
    }

    void UpdateKingSkills()
    {
        if (!PlayerData.inst.userData.IsKing)
        {
            return;
        }
        List<KingSkillInfo> skills = ConfigManager.inst.DB_KingSkill.GetAll();
        for (int i = 0; i < skills.Count; i++)
        {
            KingSkillInfo skill = skills[i];
            GameObject go = NGUITools.AddChild(kingSkillTemplate.transform.parent.gameObject, kingSkillTemplate.gameObject);
            go.name = skill.ID;
            go.SetActive(true);
            UIEventListener.Get(go).onClick = delegate { OnKingSkillPressed(skill); };
            _skillRows.Add(go);
        }
    }

    /// <summary>
    /// A king's skill: the chamber closes and the map, where the king picks the city it falls on,
    /// takes its place.
    /// </summary>
    void OnKingSkillPressed(KingSkillInfo skill)
    {
        UIManager.inst.CloseDlg();
        if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode)
        {
            PVPSystem.Instance.Map.EnterSingleSpellMode(skill);
            return;
        }
        UIManager.inst.Cloud.CoverCloud(delegate
        {
            GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
            PVPSystem.Instance.Map.EnterSingleSpellMode(skill);
        });
    }

    long KingdomId
    {
        get { return PlayerData.inst.playerCityData.cityLocation.K; }
    }

    public void OnTitlesBtnPressed()
    {
        UIManager.inst.OpenDlg("Wonder/KingdomTitleDlg", new KingdomTitleDlg.Parameter { kingdomId = KingdomId }, true, true, true);
    }

    public void OnSettingBtnPressed()
    {
        UIManager.inst.OpenDlg("Wonder/WonderSettingDlg", new WonderSettingDlg.Parameter { kingdomId = KingdomId }, true, true, true);
    }

    public void OnTreasuryBtnPressed()
    {
        WonderUtils.ShowKingdomTreasury(KingdomId);
    }

    void ClearRows()
    {
        for (int i = 0; i < _rows.Count; i++)
        {
            _rows[i].SetActive(false);
            Destroy(_rows[i]);
        }
        _rows.Clear();
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.CloseDlg();
    }
}
