/// <summary>
/// A message of the dragon knight battle: an action a player starts (attack, spell), what happens
/// to a player (under attack, enhanced, rebound) and the animation marks the round waits for (hit,
/// spell hit, finish).
/// </summary>
public class DragonKnightPacket
{
    public enum PacketType
    {
        None,
        Attack,
        Spell,
        Hit,
        SpellHit,
        UnderAttack,
        Enhance,
        Rebound,
        Finish,
    }

    public PacketType Type;
    public long PlayerId;

    public DragonKnightPacket()
    {
    }

    public DragonKnightPacket(PacketType type, long playerId)
    {
        Type = type;
        PlayerId = playerId;
    }
}
