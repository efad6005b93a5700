using UI;

/// <summary>
/// The city was forced out of where it stood: the player is told, and OK places it again. While it is open
/// (IsRunning) the back key does nothing.
/// </summary>
public class ForceBackPopup : Popup
{
    public static bool IsRunning { get; private set; }

    public UILabel contentLabel;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        IsRunning = true;
        if (contentLabel != null)
            contentLabel.text = Utils.XLAT("teleport_force_back_description");
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        IsRunning = false;
    }

    public void OnOkayClicked()
    {
        Close();
        TeleportManager.Instance.CityReplace();
    }
}
