using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the guided tutorials. A tutorial is a list of steps, one per line of the text asset
/// "Tutorial/&lt;name&gt;": the step's point, and after a tab the link (LinkerPara JSON, as a quest's
/// go-to) that shows its guide. A step whose guide shows is passed once the player has followed it
/// (the guide's hint is gone); a step without one at once. The point reached is kept on the server
/// (Player:setTutorial; "finished" at the end) and comes back with the login, so a tutorial resumes
/// after the last point it passed.
/// </summary>
public class NewTutorial
{
    public const string FINISHED = "finished";

    /// <summary>Developer switch that turns every tutorial off.</summary>
    [DevSetting("Skip tutorials")]
    public static bool skipTutorial = false;

    private static NewTutorial _instance;

    public static NewTutorial Instance
    {
        get
        {
            if (_instance == null)
                _instance = new NewTutorial();
            return _instance;
        }
    }

    private string _current;
    private string _waiting;
    private readonly Queue<string> _steps = new Queue<string>();
    private Hashtable _points = new Hashtable();

    /// <summary>The points the player reached, by tutorial, as the login brings them.</summary>
    public void SetRecordPoints(Hashtable points)
    {
        _points = points ?? new Hashtable();
    }

    /// <summary>The point the player reached in a tutorial: empty before it started, "finished" after.</summary>
    public string GetRecordPoint(string tutorial)
    {
        return _points[tutorial] as string ?? string.Empty;
    }

    /// <summary>Ends the session's running tutorial (the game restarts); the next start resumes it.</summary>
    public void Dispose()
    {
        _current = null;
        _steps.Clear();
    }

    /// <summary>Makes the tutorial the current one and marks a tutorial as running.</summary>
    public void InitTutorial(string tutorial)
    {
        _current = tutorial;
        _steps.Clear();
        TutorialManager.Instance.OnTutorialStarted();
    }

    /// <summary>Loads the current tutorial's steps after the given point and runs them.</summary>
    public void LoadTutorialData(string point)
    {
        bool passed = string.IsNullOrEmpty(point);
        foreach (string step in Steps(_current))
        {
            if (passed)
                _steps.Enqueue(step);
            passed |= Point(step) == point;
        }
        // Callers subscribe to the end event right after this call, so the run goes on next frame.
        Utils.ExecuteAtTheEndOfFrame(RunSteps);
    }

    /// <summary>
    /// Shows the guides of the steps in order, keeping each point passed, then ends the tutorial.
    /// </summary>
    void RunSteps()
    {
        if (_current == null)
            return;
        while (_steps.Count > 0)
        {
            string step = _steps.Dequeue();
            int tab = step.IndexOf('\t');
            if (tab > 0)
                LinkerHub.Instance.Distribute(step.Substring(tab + 1).Trim());
            if (LinkerHub.Instance.IsRunning())
            {
                _waiting = Point(step);
                Oscillator.Instance.updateEvent += WaitForGuide;
                return;
            }
            Record(Point(step));
        }
        Record(FINISHED);
        _current = null;
        TutorialManager.Instance.OnTutorialEnded();
    }

    /// <summary>Passes the step whose guide shows once the player has followed it.</summary>
    void WaitForGuide(double time)
    {
        if (LinkerHub.Instance.IsRunning())
            return;
        Oscillator.Instance.updateEvent -= WaitForGuide;
        Record(_waiting);
        RunSteps();
    }

    /// <summary>Keeps the point the current tutorial reached, here and on the server.</summary>
    void Record(string point)
    {
        _points[_current] = point;
        MessageHub.inst.GetPortByAction(PortType.PLAYER_TUTORIAL).SendRequest(Utils.Hash("tutorial", _current, "point", point), null, false);
    }

    static string Point(string step)
    {
        int tab = step.IndexOf('\t');
        return tab > 0 ? step.Substring(0, tab).Trim() : step;
    }

    static List<string> Steps(string tutorial)
    {
        List<string> steps = new List<string>();
        TextAsset data = Resources.Load(TutorialPath(tutorial)) as TextAsset;
        if (data == null || string.IsNullOrEmpty(data.text))
            return steps;
        foreach (string line in data.text.Split('\n'))
            if (line.Trim().Length > 0)
                steps.Add(line.Trim());
        return steps;
    }

    /// <summary>
    /// After a building's level-up: starts the tutorial made for that building and level
    /// ("Tutorial_&lt;type&gt;_&lt;level&gt;") when there is one the player has not finished.
    /// </summary>
    public void CheckTrigger(BuildingController building)
    {
        if (skipTutorial || TutorialManager.Instance.IsRunning || building == null || building.mBuildingItem == null)
            return;
        string tutorial = "Tutorial_" + building.mBuildingItem.mType + "_" + building.mBuildingItem.mLevel;
        string point = GetRecordPoint(tutorial);
        if (point == FINISHED || Steps(tutorial).Count == 0)
            return;
        InitTutorial(tutorial);
        LoadTutorialData(point);
    }

    static string TutorialPath(string tutorial)
    {
        return "Tutorial/" + tutorial;
    }
}
