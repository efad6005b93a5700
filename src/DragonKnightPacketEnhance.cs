/// <summary>
/// The player is healed or strengthened by a skill: the result carries the heal and the buffs.
/// </summary>
public class DragonKnightPacketEnhance : DragonKnightPacket
{
    public RoundResult Result;

    public DragonKnightPacketEnhance(long playerId, RoundResult result) : base(PacketType.Enhance, playerId)
    {
        Result = result;
    }
}
