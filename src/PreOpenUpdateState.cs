/// <summary>
/// Last boot step before the game opens: the hot-fix bundles the manifest lists (bundle_dict,
/// NetApi.HotfixBundleContent) would be fetched here. Assets are read from the build's Resources
/// folders (AssetManager.IsLoadAssetFromBundle), so no bundle is replaced and the step goes on.
/// </summary>
public class PreOpenUpdateState : LoadBaseState
{
    public PreOpenUpdateState(int step) : base(step)
    {
    }

    public override string Key
    {
        get
        {
            return "PreOpenUpdateState";
        }
    }

    protected override SplashDataConfig.Phase CurrentPhase
    {
        get
        {
            return SplashDataConfig.Phase.PreOpenUpdate;
        }
    }

    protected override void Prepare()
    {
        if (NetApi.inst.HotfixBundleContent != null && !AssetManager.IsLoadAssetFromBundle)
        {
            D.Log("[{0}] hot-fix bundles listed; assets come from the build's Resources", Key);
        }
        Finish();
    }
}
