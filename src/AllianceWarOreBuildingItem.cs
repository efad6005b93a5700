/*
 * Fills one building row of the ore distribution popup from static building info plus optional
 * live tile data. A null data object means the building is absent: the detail labels and info
 * button are hidden, the icon is greyed and the coordinate callback is dropped. Otherwise the left
 * ore amount is compared with the recommended amount to colour the ore text and pick an attack or
 * defence hint, and during a plunder the ore line also shows its loss rate. Clicks on the
 * coordinate label and the info button are wired on each SetData and cleared by Dispose.
 */
using System;
using UI;
using UnityEngine;
using I2.Loc;

public class AllianceWarOreBuildingItem : MonoBehaviour
{
    public Action<Coordinate> CallbackCoordClick;
    public UILabel LabelName;
    public UILabel LabelState;
    public UILabel LabelSpeed;
    public UILabel LabelCoord;
    public UILabel LabelRobState;
    public UITexture TexBuilding;
    public UIButton ButtonInfo;

    /// <summary>
    /// Derived from data in SetData, and it drives both the state text and whether the loss rate is
    /// shown.
    /// </summary>
    AllianceWarOreModel.State state;
    /// <summary>
    /// Kept so the click handlers can resolve the location or open the detail popup after SetData
    /// returns.
    /// </summary>
    object data;

    public void SetData(AllianceBuildingStaticInfo info, object data, Action<Coordinate> callback)
    {
        LabelName.text = Utils.XLAT(info.BuildName);
        string iconPath = AllianceBuildUtils.GetIconPathByAllianceBuildingType(info.type);
        BuilderFactory.Instance.HandyBuild(TexBuilding, iconPath, null);

        this.data = data;
        state = AllianceWarOreModel.GetBuildingState(data);
        LabelState.text = GetStateStr();

        bool active = data != null;
        Utils.SetActive(LabelSpeed.gameObject, active);
        Utils.SetActive(LabelCoord.gameObject, active);
        Utils.SetActive(LabelRobState.gameObject, active);
        Utils.SetActive(ButtonInfo.gameObject, active);

        if (active)
        {
            var warState = ActivityManager.Intance.allianceWar.GetAllianceWarState();
            long currentCount = AllianceBuildUtils.GetAllianceBuildingLeftOreAmount(data);
            long recommandCount = AllianceBuildUtils.GetAllianceBuildingRecommandOreAmount(data);

            bool evenCount = currentCount == recommandCount;
            bool overCount = currentCount > recommandCount;

            // The colour is neutral when the left ore equals the recommended amount, red above it
            // and green below it; for example, 150 left against 100 recommended gives red.
            string colorStr = evenCount ? "[D2C9A5FF]" : (overCount ? "[ff0000]" : "[00ff00]");

            // During preparation only the current ore is shown, and the plunder hint is blank.
            if (warState == AllianceWarActivityData.AllianceWarState.Preparing)
            {
                LabelSpeed.text = string.Format("{0}{1}[-]", colorStr, AllianceWarOreModel.GetBuildingCurrentOre(data).ToString());
                LabelRobState.text = string.Empty;
            }
            else
            {
                if (!evenCount)
                {
                    LabelRobState.text = string.Format("{0}{1}[-]", colorStr, overCount ? Utils.XLAT("event_kingdom_conquest_attack_description") : Utils.XLAT("event_kingdom_conquest_defence_description"));
                }
                else
                {
                    LabelRobState.text = string.Empty;
                }

                // Only buildings under plunder show the loss rate; other states show the plain
                // current ore.
                if (state == AllianceWarOreModel.State.Fight || state == AllianceWarOreModel.State.SelfFight)
                {
                    LabelSpeed.text = GetLostSpeedStr(colorStr);
                }
                else
                {
                    LabelSpeed.text = string.Format("{0}{1}[-]", colorStr, AllianceWarOreModel.GetBuildingCurrentOre(data).ToString());
                }
            }

            LabelCoord.text = AllianceWarOreModel.GetBuildingLocation(data).ToString();
            GreyUtility.Normal(TexBuilding.gameObject);
            CallbackCoordClick = callback;
        }
        else
        {
            GreyUtility.Grey(TexBuilding.gameObject);
            CallbackCoordClick = null;
        }

        // The handlers are assigned rather than added, so repeated SetData calls on a pooled row
        // do not stack listeners.
        UIEventListener.Get(LabelCoord.gameObject).onClick = OnCoordClick;
        UIEventListener.Get(ButtonInfo.gameObject).onClick = OnInfoClick;
    }

    public void Dispose()
    {
        UIEventListener.Get(LabelCoord.gameObject).onClick = null;
        UIEventListener.Get(ButtonInfo.gameObject).onClick = null;
        CallbackCoordClick = null;
        data = null;
    }

    void OnCoordClick(GameObject go)
    {
        Coordinate coord = AllianceWarOreModel.GetBuildingLocation(data);
        if (CallbackCoordClick != null)
        {
            CallbackCoordClick(coord);
        }
    }

    /// <summary>
    /// The detail popup gets a TileData that wraps the same raw data object.
    /// </summary>
    void OnInfoClick(GameObject go)
    {
        var tileData = new TileData(data);
        UIManager.inst.OpenPopup("AllianceWar/AllianceWarOreDetailPopup", new AllianceWarOreDetailPopup.Parameter() { tileData = tileData });
    }

    string GetStateStr()
    {
        switch(state)
        {
            case AllianceWarOreModel.State.Fight:
                return Utils.XLAT("alliance_war_plundering_name");
            case AllianceWarOreModel.State.SelfFight:
                return Utils.XLAT("alliance_war_this_plundering_name");
            case AllianceWarOreModel.State.Uncompleted:
                return Utils.XLAT("alliance_fort_status_unfinished");
            case AllianceWarOreModel.State.NotConstruct:
                return Utils.XLAT("alliance_fort_status_not_built");
            case AllianceWarOreModel.State.Constructing:
                return Utils.XLAT("alliance_fort_status_under_construction");
            case AllianceWarOreModel.State.Constructed:
                return Utils.XLAT("alliance_war_built_name");
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Builds two lines, and only the first takes the colour; for example, ore 800, loss 20 and
    /// frequency text "10" give "800", then "(-20/10" plus the seconds text.
    /// </summary>
    string GetLostSpeedStr(string colorStr)
    {
        long currentOre = AllianceWarOreModel.GetBuildingCurrentOre(data);
        long lostSpeed = AllianceWarOreModel.GetBuildingOreLostSpeed(data);
        string freqStr = ConfigManager.inst.DB_GameConfig.GetStringValue("alliance_warfare_ore_robbing_frequency", string.Empty);
        return string.Format("{0}{1}[-]\n(-{2}/{3}{4})", colorStr, currentOre.ToString(),lostSpeed.ToString(), freqStr, Utils.XLAT("id_sec"));
    }
}
