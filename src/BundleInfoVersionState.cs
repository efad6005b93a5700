/// <summary>
/// Boot step of the bundle version (NetApi.BundlesVersion, from the manifest), which the bundle
/// addresses carry (VersionManager). Assets are read from the build's Resources folders here
/// (AssetManager.IsLoadAssetFromBundle), so there is no bundle list to fetch: the step notes the
/// version and goes on.
/// </summary>
public class BundleInfoVersionState : LoadBaseState
{
    public BundleInfoVersionState(int step) : base(step)
    {
    }

    public override string Key
    {
        get
        {
            return "BundleInfoVersionState";
        }
    }

    protected override SplashDataConfig.Phase CurrentPhase
    {
        get
        {
            return SplashDataConfig.Phase.BunldeInfoVersion;
        }
    }

    protected override void Prepare()
    {
        D.Log("[{0}] bundle version {1}; assets from {2}", Key, NetApi.inst.BundlesVersion,
            AssetManager.IsLoadAssetFromBundle ? "bundles" : "the build's Resources");
        Finish();
    }
}
