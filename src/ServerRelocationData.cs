/// <summary>
/// Pairs one kingdom's world ID with its war state in the relocation list.
/// </summary>
public class ServerRelocationData
{
    public long WorldID;
    public ServerRelocationActivityData.ServerState State;
}
