/*
 * Labels an alliance fortress or alliance building tile with the owning alliance's acronym, its
 * name and a bracketed build state, and toggles a mega-defense indicator. UpdateUI keeps the tile
 * and refreshes everything. The once-per-second Oscillator tick, subscribed while enabled, only
 * re-runs the mega-defense check on the stored tile. The indicator's label depends on whether the
 * tile is in an alliance war fight and which alliance's troops are inside.
 */
using DB;
using I2.Loc;
using System;
using UnityEngine;

public class PVPFortressBanner : SpriteBanner
{
    public TextMesh m_Status;

    public GameObject m_RootNode;

    [SerializeField]
    protected GameObject m_super;

    [SerializeField]
    protected TextMesh m_superLabel;

    protected TileData m_tileData;

    public override void UpdateUI(TileData tile)
    {
        base.UpdateUI(tile);
        this.m_tileData = tile;
        this.UpdateSuper(tile);
        DB.AllianceFortressData fortressData = tile.FortressData;
        // Without fortress data there is no alliance lookup, so the name and the status both end
        // up empty.
        AllianceData data = (fortressData != null) ? DBManager.inst.DB_Alliance.Get(fortressData.allianceId) : null;
        string nameText = string.Empty;
        string stateText = string.Empty;
        if (data != null)
        {
            nameText += string.Format("({0})", data.allianceAcronym);
        }
        if (fortressData != null)
        {
            stateText = string.Format("({0})", PVPFortressBanner.GetStateString(fortressData.State));
            AllianceBuildingStaticInfo allianceBuildingStaticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(fortressData.ConfigId);
            // Config type 1 falls back to the building's local name and sits higher (-60, war part
            // -80). Any other type uses the generic fortress name and sits at -140, with the war
            // part at -160.
            if (allianceBuildingStaticInfo.type == 1)
            {
                nameText += ((!string.IsNullOrEmpty(fortressData.Name)) ? fortressData.Name : allianceBuildingStaticInfo.LocalName);
                this.m_RootNode.transform.localPosition = new Vector3(0f, -60f, 0f);
                if (this.m_AllianceWarBannerPart)
                {
                    this.m_AllianceWarBannerPart.transform.localPosition = new Vector3(0f, -80f, 0f);
                }
            }
            else
            {
                nameText += ((!string.IsNullOrEmpty(fortressData.Name)) ? fortressData.Name : Utils.XLAT("alliance_fortress_name"));
                this.m_RootNode.transform.localPosition = new Vector3(0f, -140f, 0f);
                if (this.m_AllianceWarBannerPart)
                {
                    this.m_AllianceWarBannerPart.transform.localPosition = new Vector3(0f, -160f, 0f);
                }
            }
        }
        this.Name = nameText;
        this.m_Status.text = stateText;
        // The status is blanked for a tile of another alliance that has joined the current
        // alliance war and is in the player's alliance group, while the alliance war activity is
        // not empty.
        if (tile.AllianceID != PlayerData.inst.allianceId && !ActivityManager.Intance.allianceWar.IsEmpty() && AllianceWarPayload.Instance.IsAllianceCurrentJoined(tile.AllianceID) && AllianceWarPayload.Instance.IsAllianceInSameGroup(tile.AllianceID, PlayerData.inst.allianceId))
        {
            this.m_Status.text = string.Empty;
        }
    }

    public void OnEnable()
    {
        Oscillator.Instance.secondEvent += new Action<int>(this.SecondTick);
    }

    protected void SecondTick(int delta)
    {
        this.UpdateSuper(this.m_tileData);
    }

    public void OnDisable()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= new Action<int>(this.SecondTick);
        }
    }

    private void UpdateSuper(TileData tile)
    {
        if (tile == null)
        {
            return;
        }
        if (this.m_super != null)
        {
            // The indicator is switched on first, and every branch below either sets its label or
            // hides it again.
            this.m_super.gameObject.SetActive(true);
            int remainTime = SuperDefendPayload.Instance.GetRemainTime(tile, false);
            DB.AllianceFortressData fortressData = tile.FortressData;
            // The war-specific path needs an ongoing fight that the tile's alliance has joined,
            // garrisoned troops, and a fortress not owned by the player's alliance.
            if (AllianceWarPayload.Instance.IsAllianceCurrentJoined(tile.AllianceID) && !AllianceWarPayload.Instance.IsFightStateEnd && fortressData != null && fortressData.AcTroops != null && fortressData.AcTroops.Count > 0 && fortressData.allianceId != PlayerData.inst.allianceId)
            {
                // If the player's alliance holds the fortress in the war, its own troops must be
                // inside; otherwise the tile alliance's troops must be. The war variant of the
                // remaining time then decides the label.
                if ((fortressData.AcOwnerAllianceID == PlayerData.inst.allianceId && AllianceBuildUtils.IsSomeAllianceTroop(tile, PlayerData.inst.allianceId)) || (fortressData.AcOwnerAllianceID != PlayerData.inst.allianceId && AllianceBuildUtils.IsSomeAllianceTroop(tile, tile.AllianceID)))
                {
                    remainTime = SuperDefendPayload.Instance.GetRemainTime(tile, true);
                    if (remainTime > 0)
                    {
                        this.m_superLabel.text = Utils.XLAT("alliance_warfare_mega_defense_in_progress_name");
                    }
                    else
                    {
                        this.m_super.gameObject.SetActive(false);
                    }
                    return;
                }
            }
            // Outside that path, the indicator only shows for tiles on the player's own world.
            if (remainTime > 0 && tile.Location.K == PlayerData.inst.userData.world_id)
            {
                this.m_superLabel.text = Utils.XLAT("march_mega_defense_in_progress_name");
            }
            else
            {
                this.m_super.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Maps the server's state string to a localized status. An unrecognized state gives an empty
    /// string.
    /// </summary>
    public static string GetStateString(string state)
    {
        switch (state)
        {
            case "unComplete":
                return Utils.XLAT("alliance_fort_status_unfinished");
            case "building":
                return Utils.XLAT("alliance_fort_status_under_construction");
            case "unDefend":
                return Utils.XLAT("alliance_fort_status_not_garrisoned");
            case "defending":
                return Utils.XLAT("alliance_fort_status_garrisoned");
            case "broken":
                return Utils.XLAT("alliance_fort_status_damaged");
            case "repairing":
                return Utils.XLAT("alliance_fort_status_repair");
            case "demolishing":
                return Utils.XLAT("alliance_fort_status_demolishing");
            default:
                break;
        }
        return string.Empty;
    }
}
