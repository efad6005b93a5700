using UI;

/// <summary>Using a megaphone opens the kingdom chat with the megaphone input ready.</summary>
public class MegaphoneUse : ItemBaseUse
{
    public MegaphoneUse(long id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    public MegaphoneUse(string id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    protected override void CustomUse(System.Action<bool, object> resultHandler)
    {
        UIManager.inst.OpenDlg("Chat/ChatDlg", new Chat.ChatDlg.Parameter
        {
            channelType = Chat.ChatDlg.Parameter.ChannelType.kingdom,
            isOpenMegaphone = true
        }, true, true, true);
    }
}
