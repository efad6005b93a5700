using System;

/// <summary>
/// State of the guided tutorials: whether one is running (and paused), the tutorial A/B variants
/// and stronghold levels the server assigns the player, and the event raised when a tutorial ends.
/// NewTutorial runs the tutorials themselves.
/// </summary>
public class TutorialManager
{
    /// <summary>A/B variant of a tutorial; the server sends it as a number, 0 being the first.</summary>
    public enum ABTestType
    {
        First = 0,
        Second = 1,
    }

    /// <summary>The new-player tutorial, whose end marks the tutorial as finished.</summary>
    public const string MAIN_TUTORIAL = "Tutorial_main";

    private static TutorialManager _instance;

    public static TutorialManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new TutorialManager();
            return _instance;
        }
    }

    public ABTestType Resolution;
    public ABTestType EarlyGoalType;
    public long JoinAllianceStrongholdLevel;
    public long EnterWonderStrongholdLevel;
    public long LastJoinAllianceLevel;
    public long LastEnterWonderLevel;

    public event Action onTutotialFinished;

    private bool _running;
    private int _pauses;

    /// <summary>Whether a tutorial is under way and not paused by a popup over it.</summary>
    public bool IsRunning
    {
        get { return _running && _pauses == 0; }
    }

    /// <summary>Holds the running tutorial while a popup is over it; each Pause needs a Resume.</summary>
    public void Pause()
    {
        _pauses++;
    }

    public void Resume()
    {
        if (_pauses > 0)
            _pauses--;
    }

    /// <summary>Whether the player has been through the new-player tutorial.</summary>
    public bool CheckTutorialIsFinish()
    {
        return NewTutorial.skipTutorial || NewTutorial.Instance.GetRecordPoint(MAIN_TUTORIAL) == NewTutorial.FINISHED;
    }

    /// <summary>Drops the session's tutorial state (the game restarts); the next login sets it again.</summary>
    public void Dispose()
    {
        _instance = null;
    }

    public void OnTutorialStarted()
    {
        _running = true;
    }

    public void OnTutorialEnded()
    {
        _running = false;
        if (onTutotialFinished != null)
            onTutotialFinished();
    }
}
