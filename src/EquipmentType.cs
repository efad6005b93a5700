/// <summary>
/// Whose equipment an outfit belongs to: the player's lord (the hero bag) or the dragon knight.
/// </summary>
public enum EquipmentType
{
    PLAYER = 0,
    Hero = PLAYER,
    DragonKnight = 1,
}
