using UnityEngine;

/// <summary>
/// Tells the platform layer where the app is in its life (started, game started or restarted,
/// quitting). Desktop builds have no native layer: the steps are logged.
/// </summary>
public static class PlatformAdaptor
{
    public static void NotifyApplicationStart()
    {
        Debug.Log("PlatformAdaptor: application start");
    }

    public static void NotifyGameStart()
    {
        Debug.Log("PlatformAdaptor: game start");
    }

    public static void NotifyGameRestart()
    {
        Debug.Log("PlatformAdaptor: game restart");
    }

    public static void NotifyApplicationQuit()
    {
        Debug.Log("PlatformAdaptor: application quit");
    }
}
