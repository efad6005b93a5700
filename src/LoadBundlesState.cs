/// <summary>
/// Boot step that makes the bundles ready before the login. With assets read from the build's
/// Resources folders (AssetManager.IsLoadAssetFromBundle) every bundle counts as cached
/// (BundleManager), so nothing is to be loaded and the step goes on.
/// </summary>
public class LoadBundlesState : LoadBaseState
{
    public LoadBundlesState(int step) : base(step)
    {
    }

    public override string Key
    {
        get
        {
            return "LoadBundlesState";
        }
    }

    protected override SplashDataConfig.Phase CurrentPhase
    {
        get
        {
            return SplashDataConfig.Phase.LoadBundles;
        }
    }

    protected override void Prepare()
    {
        Finish();
    }
}
