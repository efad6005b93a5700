using UI;

/// <summary>
/// Boot step that waits for the UI the game start needs: the cloud cover the city load lifts
/// (UIManager.Cloud, loaded with the other early prefabs by InitUserDataState) and the main HUD,
/// made here, which the game start shows.
/// </summary>
public class LoadPreUIState : LoadBaseState
{
    public LoadPreUIState(int step) : base(step)
    {
    }

    public override string Key
    {
        get
        {
            return "LoadPreUIState";
        }
    }

    protected override SplashDataConfig.Phase CurrentPhase
    {
        get
        {
            return SplashDataConfig.Phase.LoadPreUI;
        }
    }

    protected override void Prepare()
    {
        if (UIManager.inst.publicHUD == null)
        {
            D.error("[{0}] the main HUD could not be made", Key);
        }
        if (IsReady())
        {
            Finish();
            return;
        }
        Oscillator.Instance.updateEvent += UpdateEventHandler;
    }

    private static bool IsReady()
    {
        return UIManager.inst.Cloud != null;
    }

    private void UpdateEventHandler(double t)
    {
        if (IsReady())
        {
            Finish();
        }
    }

    protected override void Finish()
    {
        if (IsDestroy)
        {
            return;
        }
        RemoveHandler();
        base.Finish();
    }

    protected override void OnDispose()
    {
        RemoveHandler();
    }

    private void RemoveHandler()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.updateEvent -= UpdateEventHandler;
        }
    }
}
