/// <summary>
/// The player is hit: the result carries the damage and the buffs it brings.
/// </summary>
public class DragonKnightPacketUnderAttack : DragonKnightPacket
{
    public RoundResult Result;

    public DragonKnightPacketUnderAttack(long playerId, RoundResult result) : base(PacketType.UnderAttack, playerId)
    {
        Result = result;
    }
}
