/// <summary>
/// First boot step: settles the address of the game server. NetApi.BuildFinalServerURL takes the
/// server switch list kept in the settings (NetApi.SERVER_IP), else the default domain of the
/// device's region; every later call is built from it.
/// </summary>
public class InitState : LoadBaseState
{
    public InitState(int step) : base(step)
    {
    }

    public override string Key
    {
        get
        {
            return "InitState";
        }
    }

    protected override SplashDataConfig.Phase CurrentPhase
    {
        get
        {
            return SplashDataConfig.Phase.Init;
        }
    }

    protected override void Prepare()
    {
        NetApi.inst.BuildFinalServerURL();
        D.Log("[{0}] game server {1}", Key, NetApi.GetCurrentUrl());
        Finish();
    }
}
