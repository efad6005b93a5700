/// <summary>
/// Boot step of the real-time message service (chat push). Server pushes reach this client inside
/// the server's replies (MessageHub); chat messages come through the chat service, where the step
/// joins the player's kingdom, alliance and own channels (making them) after clearing the service
/// state of an earlier session.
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
        Chat.ChatManager chat = GameEngine.Instance.ChatManager;
        if (chat != null)
        {
            chat.GetChatChannel(chat.kingdomChannelId);
            chat.GetChatChannel(chat.allianceChannelId);
            chat.GetChatChannel(chat.userChannelId);
        }
        Finish();
    }
}
