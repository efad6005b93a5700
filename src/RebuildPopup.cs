using UI;

/// <summary>
/// The city was destroyed: the player is told, and OK has it rebuilt on a free spot of the kingdom. While it is open
/// (IsRunning) the back key does nothing.
/// </summary>
public class RebuildPopup : Popup
{
    public static bool IsRunning { get; private set; }

    public UILabel contentLabel;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        IsRunning = true;
        if (contentLabel != null)
            contentLabel.text = Utils.XLAT("teleport_rebuild_city_description");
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
