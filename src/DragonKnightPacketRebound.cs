/// <summary>
/// The attacker takes back part of the damage it dealt (the target's rebound).
/// </summary>
public class DragonKnightPacketRebound : DragonKnightPacket
{
    public RoundResult Result;

    public DragonKnightPacketRebound(long playerId, RoundResult result) : base(PacketType.Rebound, playerId)
    {
        Result = result;
    }
}
