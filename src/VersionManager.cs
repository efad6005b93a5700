/// <summary>
/// Version of the asset bundle files for their download addresses: the bundle version of the
/// server manifest (NetApi.BundlesVersion), as the files carry no versions of their own here.
/// </summary>
public class VersionManager
{
    private static VersionManager _instance;

    public static VersionManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new VersionManager();
            }
            return _instance;
        }
    }

    public string GetBundleVersionHead(string fileName)
    {
        return NetApi.inst.BundlesVersion;
    }

    public void Dispose()
    {
        _instance = null;
    }
}
