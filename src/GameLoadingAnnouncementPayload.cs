/*
 * Holds an announcement string in a singleton created on first use. Each assignment stores the
 * text, then raises AnnoucementContentReady, so listeners read the property inside their handler.
 */
using System;
using UnityEngine.UI;

public class GameLoadingAnnouncementPayload
{
    private static GameLoadingAnnouncementPayload _instance;

    public static GameLoadingAnnouncementPayload Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameLoadingAnnouncementPayload();
            }
            return _instance;
        }
    }

    private string _announcementContent;

    public string AnnouncementContent
    {
        get { return _announcementContent; }
        // Fires on every assignment, including null or an unchanged value.
        set
        {
            _announcementContent = value;
            if (AnnoucementContentReady != null)
            {
                AnnoucementContentReady();
            }
        }
    }

    public event Action AnnoucementContentReady;
}
