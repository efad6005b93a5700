// Namespaces of the project's NGUI asset-manager extensions that files import; their members are
// not used by the code that builds here.
namespace NGUI.Lorlato
{
}

namespace NGUI.GameRes
{
}

namespace NGUI.DynamicAssetMgr
{
}

namespace NGUI.AssetMgrExtention
{
}
