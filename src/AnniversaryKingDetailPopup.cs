using System.Collections.Generic;
using UI;
using DB;
using I2.Loc;
/// <summary>
/// Shows details for one king slot. For an occupying player, it displays the name, portrait and
/// troop numbers. For an empty or NPC slot, it displays an anonymous portrait and troop totals
/// computed from the slot's configured units. The challenge button closes the popup and opens the
/// send-march dialog for this slot.
/// </summary>
public class AnniversaryKingDetailPopup : Popup
{
    private AnniversaryManager.AnniversarySlotData _slotData;
    public UILabel title;
    public UIButton challengeBt;
    public UILabel playerName;
    public UILabel troopCount;
    public UILabel troopPower;
    public UITexture playerIcon;
    public int _slotIndex;
    private AnniversaryChampionMainInfo _mainInfo;
    /// <summary>
    /// Stays -1 unless the opener supplies an index; it is passed on unchanged to the march dialog.
    /// </summary>
    private long _index = -1;
    public class Parameter : PopupParameter
    {
        public AnniversaryManager.AnniversarySlotData slotData;
        public AnniversaryChampionMainInfo mainInfo;
        public int slotIndex;
        public long index = -1;
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        Parameter tmpParam = orgParam as Parameter;
        _slotData = tmpParam.slotData;
        _mainInfo = tmpParam.mainInfo;
        _slotIndex = tmpParam.slotIndex;
        _index = tmpParam.index;
        UpdateUI();
    }

    void UpdateUI()
    {
        // User ids below this value are shown as real players; null slot data or ids at or above
        // it are shown as mysterious troops built from config.
        long npcStartUserId = 6000000000L;
        if (_slotData != null && _slotData.Uid < npcStartUserId)
        {
            Dictionary<string, string> parms = new Dictionary<string, string>();
            parms.Add("0", _slotData.Name);
            title.text = ScriptLocalization.GetWithPara("id_uppercase_troop_details", parms, true);

            playerName.text = _slotData.Name;
            string portraitPath = UserData.GetPortraitIconPath(_slotData.Portrait);
            CustomIconLoader.Instance.requestCustomIcon(playerIcon, portraitPath, _slotData.Icon,false);
            LordTitlePayload.Instance.ApplyUserAvator(playerIcon, _slotData.LordTitleId, 1);
            troopCount.text = _slotData.TroopCount.ToString();
            troopPower.text = Utils.FormatThousands(_slotData.TroopPower.ToString());
        }
        else
        {
            BuilderFactory.Instance.HandyBuild(playerIcon, "Texture/Hero/Portrait_Icon/player_anonymous", null, true, false, string.Empty);
            string name = ScriptLocalization.Get("id_mysterious_troops_name", true);
            playerName.text = name; ;
            title.text = name;
            List<UnitGroup.UnitRecord> units = _mainInfo.Units.GetUnitList();
            int count = 0;
            int power = 0;
            // Example: 100 units of power 5 plus 50 units of power 10 give a count of 150 and a
            // power of 500 + 500 = 1000.
            for (int i = 0; i < units.Count; i++)
            {
                count += units[i].value;
                Unit_StatisticsInfo statistics = ConfigManager.inst.DB_Unit_Statistics.GetData(units[i].internalId);
                power += statistics.Power * units[i].value;
            }
            troopCount.text = count.ToString();
            troopPower.text = Utils.FormatThousands(power.ToString());
        }
    }
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        // Releases the portrait texture built through BuilderFactory for the anonymous case.
        BuilderFactory.Instance.Release(playerIcon);
    }
    public void OnChallenge()
    {
        // The popup is closed before the march dialog opens, so the dialog is not stacked under
        // it.
        OnCloseHandler();
        AnniversarySendMarchDlg.Parameter param = new AnniversarySendMarchDlg.Parameter();
        param.isChangellen = true;
        param.slotIndex = _slotIndex;
        param.index = _index;
        UIManager.inst.OpenDlg("Anniversary/AnniversarySendMarchDlg", param, true, true, true);
    }

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    bool CanChallenge()
    {
        // Returns false once the event end time has passed; otherwise it requires stronghold level
        // 6 or higher.
        if (AnniversaryManager.Instance.EndTime < NetServerTime.inst.ServerTimestamp)
            return false;
        return PlayerData.inst.CityData.mStronghold.mLevel >= 6;
    }
    

}
