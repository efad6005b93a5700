using UnityEngine;

/// <summary>
/// Tells the platform layer where the app is in its life (started, game started or restarted,
/// quitting). Desktop builds have no native layer: the state is kept and logged.
/// </summary>
public static class PlatformAdaptor
{
    public static bool ApplicationStarted { get; private set; }
    public static bool GameStarted { get; private set; }
    public static int GameRestarts { get; private set; }

    public static void NotifyApplicationStart()
    {
        ApplicationStarted = true;
        Debug.Log("PlatformAdaptor: application start");
    }

    public static void NotifyGameStart()
    {
        GameStarted = true;
        Debug.Log("PlatformAdaptor: game start");
    }

    public static void NotifyGameRestart()
    {
        GameRestarts++;
        GameStarted = false;
        Debug.Log("PlatformAdaptor: game restart");
    }

    public static void NotifyApplicationQuit()
    {
        ApplicationStarted = false;
        Debug.Log("PlatformAdaptor: application quit");
    }
}
