/*
 * Draws the alliance war ore readout and flag beside a map tile's name banner. SetTileData keeps
 * the tile and the name text mesh; on a new tile it also repositions the flag and ore icon, while
 * on the same tile only the text is refreshed. While enabled, each Oscillator secondEvent tick
 * repeats the full refresh. UpdateAcInfo decides visibility from the war state and the tile's
 * building alliance. It then writes the remaining ore amount plus a plunder or protect suffix
 * chosen from the troops present.
 */
using System.Collections.Generic;
using UnityEngine;

public class PVPAllianceWarBannerPart : MonoBehaviour
{
    [SerializeField]
    protected TextMesh m_AcOreAmountLabel;

    [SerializeField]
    protected SpriteRenderer m_AcOreIcon;

    [SerializeField]
    protected SpriteRenderer m_AcWarFlagIcon;

    [SerializeField]
    protected SpriteRenderer m_AnnAcWarFlagIcon;

    [SerializeField]
    protected GameObject m_AcWarNode;

    protected TileData m_TileData;
    protected TextMesh _nameTextMesh;
    protected Renderer _nameRender;
    protected Renderer _oreAmountRender;
    /// <summary>
    /// Reused for each localization call so that the ore amount is passed as parameter "0".
    /// </summary>
    protected Dictionary<string, string> _keyParam = new Dictionary<string, string>();
    /// <summary>
    /// Troop map taken from the tile's fortress or temple data on each refresh; null for other tile
    /// types, which get no suffix.
    /// </summary>
    protected Dictionary<long, long> _acTroops = new Dictionary<long, long>();

    public void SetTileData(TileData tile, TextMesh nameTextMesh, Renderer nameRender)
    {
        if (tile != m_TileData)
        {
            m_TileData = tile;
            _nameTextMesh = nameTextMesh;
            _nameRender = nameRender;
            UpdateUI(m_TileData);
            UpdateAcFlagPosition();
            UpdateAcOreFlagPosition();
        }
        else
        {
            UpdateUI(tile);
        }
    }

    public void OnInfoClick()
    {
        AllianceWarOreDetailPopup.Parameter p = new AllianceWarOreDetailPopup.Parameter();
        p.tileData = m_TileData;
        UI.UIManager.inst.OpenPopup("AllianceWar/AllianceWarOreDetailPopup", p);
    }

    protected void UpdateUI(TileData tileData)
    {
        UpdateAcInfo(tileData);
    }

    /// <summary>
    /// Checks run in order. An ended fight hides the node, and a null tile leaves it untouched. No
    /// alliance war activity, or an unjoined building alliance, hides it. The player's own or a
    /// same-group alliance shows it, and any other alliance hides it.
    /// </summary>
    protected void UpdateAcInfo(TileData tile)
    {
        if (AllianceWarPayload.Instance.IsFightStateEnd)
        {
            NGUITools.SetActive(m_AcWarNode, false);
            return;
        }

        if (tile == null) return;

        if (ActivityManager.Intance.allianceWar.IsEmpty() ||
            !AllianceWarPayload.Instance.IsAllianceCurrentJoined(tile.BuildingAllianceID))
        {
            NGUITools.SetActive(m_AcWarNode, false);
            return;
        }

        if (tile.BuildingAllianceID == PlayerData.inst.allianceId ||
            AllianceWarPayload.Instance.IsAllianceInSameGroup(tile.BuildingAllianceID,PlayerData.inst.allianceId))
        {
            NGUITools.SetActive(m_AcWarNode, true);
            long oreAmount = AllianceBuildUtils.GetAllianceBuildingLeftOreAmount(tile);
            long recOreAmount = AllianceBuildUtils.GetAllianceBuildingRecommandOreAmount(tile);
            bool needChange = oreAmount > recOreAmount;
            _keyParam.Clear();
            // The label starts as the localized mine text with the remaining ore amount; a suffix
            // is added below only when the tile has troop entries.
            _keyParam.Add("0", AllianceBuildUtils.GetAllianceBuildingLeftOreAmount(tile).ToString());
            string infoStr = I2.Loc.ScriptLocalization.GetWithPara("alliance_war_mine_name", _keyParam, true);
            m_AcOreAmountLabel.text = infoStr;

            if (tile.TileType == TileType.AllianceFortress)
            {
                _acTroops = tile.FortressData != null ? tile .FortressData.AcTroops : null;
            }
            else if (tile.TileType == TileType.AllianceTemple)
            {
                _acTroops = tile.TempleData != null ? tile.TempleData.AcTroops : null;
            }
            else
            {
                _acTroops = null;
            }

            if (_acTroops != null 
                && _acTroops.Count > 0
                && AllianceWarPayload.Instance.IsAllianceCurrentJoined(tile.BuildingAllianceID))
            {
                string thisPlunder = string.Format("({0})", Utils.XLAT("alliance_war_this_plundering_name"));
                string otherPlunder = string.Format("({0})", Utils.XLAT("alliance_war_plundering_name"));
                string thisProtection = string.Format("({0})", Utils.XLAT("alliance_war_this_protecting_name"));
                // The first matching IsSomeAllianceTroop check picks the suffix, and if none match
                // the label keeps no suffix. On the player's own building the check with 0 comes
                // first. There, IsAllianceBuildingAcAttackByYou returning true gives the
                // protecting suffix and false gives the others-plundering one.
                if (tile.BuildingAllianceID == PlayerData.inst.allianceId ||
                    AllianceWarPayload.Instance.IsAllianceInSameGroup(tile.BuildingAllianceID, PlayerData.inst.allianceId))
                {
                    if (tile.BuildingAllianceID == PlayerData.inst.allianceId)
                    {
                        if (AllianceBuildUtils.IsSomeAllianceTroop(tile, 0))
                        {
                            if (!AllianceBuildUtils.IsAllianceBuildingAcAttackByYou(tile.TileType, tile.Location))
                            {
                                m_AcOreAmountLabel.text = infoStr + otherPlunder;
                            }
                            else
                            {
                                m_AcOreAmountLabel.text = infoStr + thisProtection;
                            }
                        }
                        else if (AllianceBuildUtils.IsSomeAllianceTroop(tile, PlayerData.inst.allianceId))
                        {
                            m_AcOreAmountLabel.text = infoStr + thisPlunder;
                        }
                        else if (AllianceBuildUtils.IsSomeAllianceTroop(tile, tile.BuildingAllianceID))
                        {
                            m_AcOreAmountLabel.text = infoStr + thisProtection;
                        }
                        else if (AllianceBuildUtils.IsSomeAllianceTroop(tile, 0))
                        {
                            m_AcOreAmountLabel.text = infoStr + otherPlunder;
                        }
                    }
                    else
                    {
                        // On a same-group alliance's building, the player's alliance troops win
                        // over the owner's troops, which win over the 0 check.
                        if (AllianceBuildUtils.IsSomeAllianceTroop(tile, PlayerData.inst.allianceId))
                        {
                            m_AcOreAmountLabel.text = infoStr + thisPlunder;
                        }
                        else if (AllianceBuildUtils.IsSomeAllianceTroop(tile, tile.BuildingAllianceID))
                        {
                            m_AcOreAmountLabel.text = infoStr + thisProtection;
                        }
                        else if (AllianceBuildUtils.IsSomeAllianceTroop(tile, 0))
                        {
                            m_AcOreAmountLabel.text = infoStr + otherPlunder;
                        }
                    }
                }
            }
        }
        else
        {
            NGUITools.SetActive(m_AcWarNode, false);
        }
    }

    /// <summary>
    /// True only when the player is in an alliance and the tile's fortress or temple was created
    /// before the alliance war match start time; any other tile type gives false.
    /// </summary>
    protected bool CouldShowAcInfo(TileData tileData)
    {
        if (PlayerData.inst.allianceId <= 0)
        {
            return false;
        }

        if (tileData != null)
        {
            if (tileData.TileType == TileType.AllianceFortress && tileData.FortressData != null)
            {
                return tileData.FortressData.CreateTime < ActivityManager.Intance.allianceWar.MatchStartTime;
            }
            else if (tileData.TileType == TileType.AllianceTemple && tileData.TempleData != null)
            {
                return tileData.TempleData.CreateTime < ActivityManager.Intance.allianceWar.MatchStartTime;
            }
        }

        return false;
    }

    /// <summary>
    /// With no tile only UpdateUI runs, so an ended fight still hides the node.
    /// </summary>
    protected void SecondTick(int delta)
    {
        if (m_TileData != null)
        {
            UpdateUI(m_TileData);
            UpdateAcFlagPosition();
            UpdateAcOreFlagPosition();
        }
        else
        {
            UpdateUI(null);
        }
    }

    void OnEnable()
    {
        // Removing before adding means the handler is never attached twice.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= SecondTick;
            Oscillator.Instance.secondEvent += SecondTick;
        }
    }

    void OnDisable()
    {
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= SecondTick;
    }

    /// <summary>
    /// Places the flag's parent just left of the name. The name's world-space left edge at its
    /// vertical center is converted into the name mesh's local space and moved 15 units left,
    /// keeping the parent's own y and z. For example, a left edge at local x -40 puts the parent at
    /// x -55.
    /// </summary>
    private void UpdateAcFlagPosition()
    {
        // The renderer is fetched lazily from the text mesh when none was passed in.
        if (_nameRender == null && _nameTextMesh != null)
            _nameRender = _nameTextMesh.GetComponent<Renderer>();

        // Unity's bool conversion is false for a null or destroyed renderer, so nothing moves
        // until the name has one.
        if (_nameRender)
        {
            var bounds = _nameRender.bounds;
            var start = new Vector3(bounds.min.x, bounds.center.y, bounds.center.z);
            start = _nameTextMesh.transform.InverseTransformPoint(start);
            start.x -=15;
            start.y = m_AcWarFlagIcon.transform.parent.localPosition.y;
            start.z = m_AcWarFlagIcon.transform.parent.localPosition.z;
            m_AcWarFlagIcon.transform.parent.localPosition = start;
            // While the PeakednessBattle activity is open, the flag takes the alternate flag
            // sprite.
            if (m_AnnAcWarFlagIcon && ActivityManager.Intance.PeakednessBattle.IsOpend)
            {
                m_AcWarFlagIcon.sprite = m_AnnAcWarFlagIcon.sprite;
            }
        }
    }

    /// <summary>
    /// Same placement as the flag, applied to the ore icon itself against the ore amount label's
    /// left edge.
    /// </summary>
    private void UpdateAcOreFlagPosition()
    {
        if (_oreAmountRender == null && m_AcOreAmountLabel != null)
            _oreAmountRender = m_AcOreAmountLabel.GetComponent<Renderer>();

        if (_oreAmountRender)
        {
            var bounds = _oreAmountRender.bounds;
            var start = new Vector3(bounds.min.x, bounds.center.y, bounds.center.z);
            start = m_AcOreAmountLabel.transform.InverseTransformPoint(start);
            start.x -= 15;
            start.y = m_AcOreIcon.transform.localPosition.y;
            start.z = m_AcOreIcon.transform.localPosition.z;
            m_AcOreIcon.transform.localPosition = start;
        }
    }
}
