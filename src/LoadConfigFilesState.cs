/// <summary>
/// Boot step that reads the config data files into ConfigManager's tables (the DB_* tables every
/// system reads), once the files are current.
/// </summary>
public class LoadConfigFilesState : LoadBaseState
{
    public LoadConfigFilesState(int step) : base(step)
    {
    }

    public override string Key
    {
        get
        {
            return "LoadConfigFilesState";
        }
    }

    protected override SplashDataConfig.Phase CurrentPhase
    {
        get
        {
            return SplashDataConfig.Phase.LoadConfigFiles;
        }
    }

    protected override void Prepare()
    {
        int tables = ConfigManager.inst.LoadConfigFiles();
        D.Log("[{0}] {1} tables read from data files", Key, tables);
        Finish();
    }
}
