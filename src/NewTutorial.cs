using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the guided tutorials. A tutorial is a list of step points, one per line of the text asset
/// "Tutorial/&lt;name&gt;"; the point reached is kept per player ("finished" at the end), so a
/// tutorial resumes after the last point it passed. The steps' on-screen guides come with their
/// prefabs; a tutorial without step data has nothing to show and ends at once.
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
    private readonly Queue<string> _steps = new Queue<string>();

    /// <summary>The point the player reached in a tutorial: empty before it started, "finished" after.</summary>
    public string GetRecordPoint(string tutorial)
    {
        return PlayerPrefsEx.GetStringByUid("tutorial_" + tutorial, string.Empty);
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
            passed |= step == point;
        }
        // Callers subscribe to the end event right after this call, so the run goes on next frame.
        Utils.ExecuteAtTheEndOfFrame(RunSteps);
    }

    /// <summary>Passes the steps in order, keeping each point reached, then ends the tutorial.</summary>
    void RunSteps()
    {
        if (_current == null)
            return;
        while (_steps.Count > 0)
            PlayerPrefsEx.SetStringByUid("tutorial_" + _current, _steps.Dequeue());
        PlayerPrefsEx.SetStringByUid("tutorial_" + _current, FINISHED);
        _current = null;
        TutorialManager.Instance.OnTutorialEnded();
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
