using UnityEngine;
using DB;

/// <summary>
/// One row of the watchtower: an incoming march or a rally aimed at the player, by id.
/// </summary>
public class WatchEntity
{
    public enum EntityType
    {
        March,
        Rally
    }

    static readonly Color HostileColor = new Color(0.86f, 0.16f, 0.16f);
    static readonly Color FriendlyColor = new Color(0.2f, 0.75f, 0.25f);
    static readonly Color ScoutColor = new Color(0.95f, 0.75f, 0.15f);

    public EntityType m_Type;
    public long m_Id;

    public WatchEntity(EntityType type, long id)
    {
        m_Type = type;
        m_Id = id;
    }

    /// <summary>
    /// Progress bar colour: red for attacks and rallies, yellow for scouts, green for help
    /// (reinforcements and trade).
    /// </summary>
    public Color GetColor()
    {
        if (m_Type == EntityType.Rally)
        {
            return HostileColor;
        }
        MarchData march = DBManager.inst.DB_March.Get(m_Id);
        if (march == null)
        {
            return HostileColor;
        }
        switch (march.type)
        {
            case MarchData.MarchType.scout:
                return ScoutColor;
            case MarchData.MarchType.reinforce:
            case MarchData.MarchType.fortress_reinforce:
            case MarchData.MarchType.temple_reinforce:
            case MarchData.MarchType.wonder_reinforce:
            case MarchData.MarchType.trade:
                return FriendlyColor;
            default:
                return HostileColor;
        }
    }
}
