/*
 * Shows the target of a scout and sends the scouts on confirm. OnOpen stores the Parameter and, if
 * the opener gave no map data, picks it from the coordinate. UpdateUI reads the tile there once,
 * on show. OnConfirmClicked routes the scout through the PvP controller when that system is
 * available, and through the march system otherwise.
 */
using UI;
using UnityEngine;
using DB;

/// <summary>
/// Confirms scouting a tile (opened as "scoutConfirmDlg" from the touch circle): whom or what the
/// scouts go to, where, and how long they travel; confirming sends them through the map
/// controller.
/// </summary>
public class ScoutConfirmDlg : Dialog
{
    /// <summary>
    /// Scout speed in tiles per minute.
    /// </summary>
    public const float SCOUT_SPEED = 30f;

    public class Parameter : Dialog.DialogParameter
    {
        public Coordinate targetLocation;
        public DynamicMapData mapData;
    }

    public UILabel targetNameLabel;
    public UILabel coordinateLabel;
    public UILabel marchTimeLabel;
    public UITexture portrait;
    public UIButton confirmButton;

    Parameter m_Parameter;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // Without a Parameter a fresh one is used, so the target is the default coordinate.
        m_Parameter = orgParam as Parameter ?? new Parameter();
        if (m_Parameter.mapData == null)
        {
            m_Parameter.mapData = MapUtils.IsPitWorld(m_Parameter.targetLocation.K) ? PitMapData.MapData : PVPMapData.MapData;
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        UpdateUI();
    }

    void UpdateUI()
    {
        Coordinate target = m_Parameter.targetLocation;
        TileData tile = m_Parameter.mapData.GetReferenceAt(target);
        if (targetNameLabel != null)
        {
            targetNameLabel.text = GetTargetName(tile);
        }
        if (coordinateLabel != null)
        {
            coordinateLabel.text = MapUtils.GetCoordinateString(target.K, target.X, target.Y);
        }
        if (marchTimeLabel != null)
        {
            Coordinate from = PlayerData.inst.playerCityData.cityLocation;
            bool toCity = tile != null && tile.TileType == TileType.City;
            // Travel time runs from the player's city to the target at SCOUT_SPEED; toCity is set
            // when the target tile is a city.
            marchTimeLabel.text = Utils.FormatTime(MarchData.CalcMarchTime(from, target, SCOUT_SPEED, toCity), false, false, true);
        }
        if (portrait != null && tile != null && tile.UserData != null)
        {
            CustomIconLoader.Instance.requestCustomIcon(portrait, tile.UserData.PortraitPath, tile.UserData.Icon, false);
        }
        if (confirmButton != null)
        {
            // Scouting is disabled only for the player's own tile; a missing tile can still be
            // scouted.
            confirmButton.isEnabled = tile == null || tile.OwnerID != PlayerData.inst.uid;
        }
    }

    static string GetTargetName(TileData tile)
    {
        if (tile == null)
        {
            return string.Empty;
        }
        if (tile.UserData != null)
        {
            AllianceData alliance = DBManager.inst.DB_Alliance.Get(tile.AllianceID);
            // A player's tile shows as (acronym)name when the alliance is found, for example
            // (ABC)Name, and as the bare name otherwise.
            return alliance != null ? string.Format("({0}){1}", alliance.allianceAcronym, tile.OwnerName) : tile.OwnerName;
        }
        if (tile.FortressData != null)
        {
            return Utils.XLAT("alliance_fortress_name");
        }
        // Any other tile falls back to the generic resource text.
        return Utils.XLAT("kingdom_resource_info");
    }

    public void OnConfirmClicked()
    {
        // On the PvP path, the dialog is not closed here.
        if (PVPSystem.Instance.IsAvailable)
        {
            PVPSystem.Instance.Controller.Scout(m_Parameter.targetLocation);
        }
        else
        {
            // The dialog closes before the scout starts.
            UIManager.inst.CloseDlg();
            GameEngine.Instance.marchSystem.StartScout(m_Parameter.targetLocation);
        }
    }

    public void OnCloseClicked()
    {
        UIManager.inst.CloseDlg();
    }
}
