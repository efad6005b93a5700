/// <summary>
/// Boot step of the real-time message service (chat push). Chat messages and other pushes reach
/// this client inside the server's replies (MessageHub), so the step opens no connection of its
/// own: it clears the service state of an earlier session and goes on.
/// </summary>
public class ConnectRTMState : LoadBaseState
{
    public ConnectRTMState(int step) : base(step)
    {
    }

    public override string Key
    {
        get
        {
            return "ConnectRTMState";
        }
    }

    protected override SplashDataConfig.Phase CurrentPhase
    {
        get
        {
            return SplashDataConfig.Phase.ConnectRTM;
        }
    }

    protected override void Prepare()
    {
        NetApi.inst.ResetRTM();
        Finish();
    }
}
