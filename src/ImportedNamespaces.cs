// Namespaces that some files import (using X;) but take nothing from. Inside this assembly an empty
// namespace declaration is enough for the using directive to be legal, so none holds a type.

namespace Client { }
namespace Datas { }
namespace Daydreamer.Utility.Trigger { }
namespace Docker { }
namespace Door { }
namespace Elements.Assets { }
namespace Ext { }
namespace Foundation { }
namespace Game.Logins { }
namespace GameDataAccess.MiscData { }
namespace GameDataLogic { }
namespace GameEvent { }
namespace IAP { }
namespace JALVEDOR.Core { }
namespace Kingdoms.ProgressBarProxy { }
namespace Kingdoms.UI { }
namespace Kopio.JsonContracts { }
namespace Logic.PropertyContainer { }
namespace Logs { }
namespace M { }
namespace Merge.Event { }
namespace NOTIFY { }
namespace Oscar { }
namespace PopupMenu { }
namespace Priveza { }
namespace Purchase { }
namespace RTLUtil { }
namespace Snapshot { }
namespace Strings { }
namespace Table { }
namespace TalentTreeView { }
namespace Tallavo { }
namespace Vfx { }
namespace Zaldania { }
namespace bag { }

// Anniversary2YearKingOverDlg names these as alias targets (using FastBuf = CryptoBuf.FastBuf; ...)
// and uses neither alias: an alias needs a type, so each is an empty class.
namespace CryptoBuf
{
    public class FastBuf
    {
        public class Data { }
    }
}
