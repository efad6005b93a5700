/// <summary>State of the announcement popups shown at login.</summary>
public class AnnouncementPopupController
{
    private static AnnouncementPopupController _instance;

    public static AnnouncementPopupController Instance
    {
        get
        {
            if (_instance == null)
                _instance = new AnnouncementPopupController();
            return _instance;
        }
    }

    /// <summary>Set once the first anniversary announcement has been closed, so it is not shown again this session.</summary>
    public bool isFirstAnnPopupClosed;
}
