using UI;

/// <summary>
/// The VIP screen: the player's VIP level, points and whether VIP is running, with the levels
/// panel opened on the level the opener points at (nextVipLevel: the level that unlocks what the
/// player wanted), else the player's own.
/// </summary>
public class VIPBacePopup : Dialog
{
    public new class Parameter : DialogParameter
    {
        public int nextVipLevel;
    }

    public UILabel levelLabel;
    public UILabel pointsLabel;
    public UILabel stateLabel;
    public VIPDlg levelsPanel;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;
        HostPlayer player = PlayerData.inst.hostPlayer;
        if (levelLabel != null)
            levelLabel.text = "VIP " + player.VIPLevel;
        if (pointsLabel != null && PlayerData.inst.userData != null)
            pointsLabel.text = Utils.FormatThousands(PlayerData.inst.userData.vipPoint.ToString());
        if (stateLabel != null)
            stateLabel.text = Utils.XLAT(player.VIPActive ? "vip_status_active" : "vip_status_inactive");
        if (levelsPanel != null)
            levelsPanel.Show(param != null && param.nextVipLevel > 0 ? param.nextVipLevel : player.VIPLevel);
    }

    /// <summary>Opens the VIP points items to raise the level or the VIP time items.</summary>
    public void OnGetPointsClicked()
    {
        UIManager.inst.OpenDlg("VIP/VIPItemsDlg", null, true, true, true);
    }

    public void OnBackClicked()
    {
        UIManager.inst.BackToPreDlg();
    }
}
