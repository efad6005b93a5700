/*
 * Shows the resource tile at the coordinate passed on open, and the march gathering on it. Tile
 * and March are looked up afresh on every read from the map data and the march table. UpdateUI
 * runs on show and then every second while the dialog is visible, so it always reads the latest
 * tile value and march times. Recall uses the march found on the tile at click time.
 */
using UI;
using UnityEngine;
using DB;

/// <summary>
/// The resource tile the player gathers on (opened as "ResourceInfoDlg" from the tile's info
/// button): what the tile holds, how much the troops carry away and when they are done; the
/// troops can be called back from here.
/// </summary>
public class ResourceTileDlg : Dialog
{
    public class Parameter : Dialog.DialogParameter
    {
        public Coordinate location;
    }

    public UILabel titleLabel;
    public UILabel coordinateLabel;
    public UILabel levelLabel;
    public UILabel remainLabel;
    public UILabel loadLabel;
    public UILabel timeLabel;
    public UISlider progress;
    public UITexture icon;
    public UIButton recallButton;

    Coordinate m_Location;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Parameter parameter = orgParam as Parameter;
        if (parameter != null)
        {
            // Without a Parameter, the previous location is kept.
            m_Location = parameter.location;
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        UpdateUI();
        // Subscribing here and unsubscribing in OnHide limits the per-second refresh to the time
        // the dialog is shown.
        Oscillator.Instance.secondEvent += OnSecond;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        // The IsAvailable check skips touching the oscillator when it is not available.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    TileData Tile
    {
        get
        {
            // The K part of the coordinate picks between the pit world's map and the PvP map.
            DynamicMapData mapData = MapUtils.IsPitWorld(m_Location.K) ? PitMapData.MapData : PVPMapData.MapData;
            return mapData.GetReferenceAt(m_Location);
        }
    }

    MarchData March
    {
        get
        {
            TileData tile = Tile;
            // No tile means no march to look up.
            return tile != null ? DBManager.inst.DB_March.Get(tile.MarchID) : null;
        }
    }

    void OnSecond(int timeStamp)
    {
        UpdateUI();
    }

    void UpdateUI()
    {
        TileData tile = Tile;
        MarchData march = March;
        if (titleLabel != null)
        {
            titleLabel.text = tile != null ? Utils.XLAT(GetResourceName(tile.TileType)) : string.Empty;
        }
        if (coordinateLabel != null)
        {
            coordinateLabel.text = MapUtils.GetCoordinateString(m_Location.K, m_Location.X, m_Location.Y);
        }
        if (levelLabel != null)
        {
            levelLabel.text = tile != null ? "Lv." + tile.Level : string.Empty;
        }
        if (remainLabel != null)
        {
            remainLabel.text = tile != null ? Utils.FormatThousands(tile.Value.ToString()) : "0";
        }
        if (loadLabel != null)
        {
            loadLabel.text = march != null ? Utils.FormatThousands(march.CalculateTroopLoad().ToString()) : "0";
        }
        long left = 0;
        float done = 0f;
        // Without a march, or with a zero or negative duration, the time shows 0 and the bar stays
        // empty.
        if (march != null && march.endTime > march.startTime)
        {
            left = System.Math.Max(0, march.endTime - NetServerTime.inst.ServerTimestamp);
            // Example: start 100, end 400 and now 250 give left 150 and done 1 − 150/300 = 0.5.
            // Past the end, left is clamped to 0 and done to 1.
            done = Mathf.Clamp01(1f - (float)left / (march.endTime - march.startTime));
        }
        if (timeLabel != null)
        {
            timeLabel.text = Utils.FormatTime(left, false, false, true);
        }
        if (progress != null)
        {
            progress.value = done;
        }
        if (recallButton != null)
        {
            // Recall is enabled only for the player's own march on the tile.
            recallButton.isEnabled = march != null && march.ownerUid == PlayerData.inst.uid;
        }
    }

    static string GetResourceName(TileType type)
    {
        switch (type)
        {
            case TileType.Resource1:
                return "kingdom_tile_resource_food_name";
            case TileType.Resource2:
                return "kingdom_tile_resource_wood_name";
            case TileType.Resource3:
                return "kingdom_tile_resource_ore_name";
            case TileType.Resource4:
                return "kingdom_tile_resource_silver_name";
            case TileType.PitMine:
                return "kingdom_tile_pit_mine_name";
            default:
                return "kingdom_resource_info";
        }
    }

    public void OnRecallClicked()
    {
        MarchData march = March;
        if (march != null)
        {
            GameEngine.Instance.marchSystem.Recall(march.marchId);
        }
        // The dialog closes whether or not a march was found.
        UIManager.inst.CloseDlg();
    }

    public void OnCloseClicked()
    {
        UIManager.inst.CloseDlg();
    }
}
