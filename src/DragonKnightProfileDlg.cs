/*
 * Switches between a summon view and a profile view depending on whether PlayerData holds a dragon
 * knight. While shown, it listens for DB_DragonKnight changes and refreshes when the player's own
 * record changes; hiding unsubscribes and releases the portrait texture. The summon view previews
 * the chosen gender's portrait and posts that gender. The profile view fills in name, level, power
 * from the level config, and talent points.
 */
using System.Collections;
using UnityEngine;
using UI;
using DB;

/// <summary>
/// The player's dragon knight ("DragonKnight/DragonKnightProfileDlg"). Without a dragon knight
/// yet, the summon: pick male or female and summon ("DragonKnight:summon"). With one, its
/// portrait, name, level, power and talent points with the bar of its active talents (whose
/// detail leads to the talent tree), and the ways to its armory and its dungeon.
/// </summary>
public class DragonKnightProfileDlg : Dialog
{
    public GameObject summonRoot;
    public GameObject profileRoot;
    public UITexture portrait;
    public UIButton summonButton;
    public UILabel nameLabel;
    public UILabel levelLabel;
    public UILabel powerLabel;
    public UILabel talentPointLabel;
    public DragonKnightTalentMiniDlg talentMiniDlg;

    /// <summary>
    /// Gender picked in the summon view: Male by default, kept across shows, and sent as its int
    /// value.
    /// </summary>
    private DragonKnightGender _gender = DragonKnightGender.Male;

    public override void OnCreate(UIControler.UIParameter orgParam)
    {
        base.OnCreate(orgParam);
        // The talent bar is initialized once here; UpdateUI only shows or hides it.
        talentMiniDlg.Init();
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // Subscribing on show and unsubscribing on hide keeps a hidden dialog from refreshing and
        // keeps repeated shows from adding the handler twice.
        DBManager.inst.DB_DragonKnight.onDataChanged += OnDataChanged;
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        DBManager.inst.DB_DragonKnight.onDataChanged -= OnDataChanged;
        BuilderFactory.Instance.Release(portrait);
    }

    private void OnDataChanged(DragonKnightData data)
    {
        // Changes to other users' knights are ignored.
        if (data != null && data.UserId == PlayerData.inst.uid)
        {
            UpdateUI();
        }
    }

    private void UpdateUI()
    {
        DragonKnightData data = PlayerData.inst.dragonKnightData;
        NGUITools.SetActive(summonRoot, data == null);
        NGUITools.SetActive(profileRoot, data != null);
        if (data == null)
        {
            // Re-enabled here because OnSummonClick disables it; a reply that brings no knight
            // lands here, so the summon can be tried again.
            summonButton.isEnabled = true;
            ShowPortrait(_gender);
            talentMiniDlg.Hide();
            return;
        }
        talentMiniDlg.Show();
        ShowPortrait(data.Gender);
        nameLabel.text = Utils.XLAT(data.Name);
        levelLabel.text = string.Format(Utils.XLAT("dragon_knight_level_num"), data.Level.ToString());
        DragonKnightLevelInfo levelInfo = ConfigManager.inst.DB_DragonKnightLevel.GetByLevel(data.Level);
        // Power is shown with thousands separators, or left empty when the level has no config
        // entry.
        powerLabel.text = levelInfo != null ? Utils.FormatThousands(levelInfo.power.ToString()) : string.Empty;
        talentPointLabel.text = data.TalentPoint.ToString();
    }

    private void ShowPortrait(DragonKnightGender gender)
    {
        string path = gender == DragonKnightGender.Male ? "dk_portrait_male" : "dk_portrait_female";
        BuilderFactory.Instance.HandyBuild(portrait, "Texture/DragonKnight/Portrait/" + path, null, true, true, string.Empty);
    }

    public void OnMaleClick()
    {
        _gender = DragonKnightGender.Male;
        ShowPortrait(_gender);
    }

    public void OnFemaleClick()
    {
        _gender = DragonKnightGender.Female;
        ShowPortrait(_gender);
    }

    /// <summary>
    /// The new dragon knight arrives with the reply; the profile then replaces the summon.
    /// </summary>
    public void OnSummonClick()
    {
        // Disabled while the request is pending so a second summon is not sent. UpdateUI
        // re-enables it only if there is still no knight.
        summonButton.isEnabled = false;
        Hashtable postData = new Hashtable();
        postData["gender"] = (int)_gender;
        MessageHub.inst.GetPortByAction("DragonKnight:summon").SendRequest(postData, (bool ret, object data) =>
        {
            // Unity's overloaded null check makes a reply arriving after the dialog was destroyed
            // or hidden do nothing.
            if (this != null && IsShown)
            {
                UpdateUI();
            }
        }, true);
    }

    public void OnArmoryClick()
    {
        EquipmentTreasuryDlg.Parameter parameter = new EquipmentTreasuryDlg.Parameter();
        parameter.bagType = BagType.DragonKnight;
        UIManager.inst.OpenDlg("Equipment/DragonKnightEquipmentTreasuryDialog", parameter, true, true, true);
    }

    public void OnDungeonClick()
    {
        DragonKnightUtils.ShowDungeonScene();
    }
}
