/*
 * Lets the player type a kingdom and X/Y tile and jump the map there. The target lives in a static
 * Coordinate, so it persists between openings, and Init seeds it from the player's city. Each
 * input handler parses its field, clamps it to map bounds and writes the clamped value back. A K
 * change re-clamps X and Y as well, because tile limits depend on the kingdom. Goto closes the
 * dialog and sends the map to the stored location.
 */
using System;
using UI;
using UnityEngine;

public class PopupSearchCoordinates : Dialog
{
    public UIInput KInput;
    public UIInput XInput;
    public UIInput YInput;
    public UIButton GotoButton;

    private static Coordinate m_Location;

    public static void Init()
    {
        m_Location = PlayerData.inst.playerCityData.cityLocation;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        XInput.value = m_Location.X.ToString();
        YInput.value = m_Location.Y.ToString();
        KInput.value = m_Location.K.ToString();
        // In pit mode the K field starts blank and the target kingdom follows the map's current
        // kingdom.
        if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PitMode)
        {
            KInput.value = string.Empty;
            m_Location.K = CurrentK;
        }
    }

    public void OnCloseButtonPressed()
    {
        Close();
    }

    public void OnBackButtonPressed()
    {
        UIManager.inst.BackToPreDlg();
    }

    public void OnKInputChanged()
    {
        m_Location.K = 0L;
        // TryParse sets K to 0 when the text is not a number, and K is then clamped to [0,
        // KingdomCount].
        long.TryParse(KInput.value, out m_Location.K);
        //Max K
        m_Location.K = Math.Max(Math.Min(m_Location.K, PVPMapData.KingdomCount), 0);

        KInput.value = m_Location.K == 0 ? string.Empty :  m_Location.K.ToString();

        // A blank or zero K means "current kingdom", so the stored K takes CurrentK while the
        // field stays empty.
        if (m_Location.K == 0)
        {
            m_Location.K = CurrentK;
        }
        OnXInputChanged();
        OnYInputChanged();
    }

    public void OnXInputChanged()
    {
        long.TryParse(XInput.value, out m_Location.X);
        //Max x
        m_Location.X = Math.Max(Math.Min(m_Location.X, GetTilesPerKingdomX(m_Location.K) - 1), 0);
        XInput.value = m_Location.X.ToString();
    }

    public void OnYInputChanged()
    {
        long.TryParse(YInput.value, out m_Location.Y);
        //Max y
        m_Location.Y = Math.Max(Math.Min(m_Location.Y, GetTilesPerKingdomY(m_Location.K) - 1), 0);
        YInput.value = m_Location.Y.ToString();
    }

    public void OnGotoButtonPressed()
    {
        Close();
        if (string.IsNullOrEmpty(KInput.value))
        {
            m_Location.K = CurrentK;
        }
		// K is forced to at least 1 before the map moves.
		m_Location.K = Math.Max(m_Location.K, 1);
        PVPSystem.Instance.Map.GotoLocation(m_Location, false);
    }

    private void Close()
    {
        UIManager.inst.CloseDlg();
    }

    public long CurrentK
    {
        get { return PVPSystem.Instance.Map.CurrentKXY.K; }
    }

    public int GetTilesPerKingdomX(long k)
    {
        if (MapUtils.IsPitWorld(k))
        {
            return (int)(PitMapData.MapData.TilesPerKingdom.x);
        }
        else
        {
            return (int)(PVPMapData.MapData.TilesPerKingdom.x);
        }
    }

    public int GetTilesPerKingdomY(long k)
    {
        if (MapUtils.IsPitWorld(k))
        {
            return (int)(PitMapData.MapData.TilesPerKingdom.y);
        }
        else
        {
            return (int)(PVPMapData.MapData.TilesPerKingdom.y);
        }
    }
}
