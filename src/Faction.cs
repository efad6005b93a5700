/// <summary>
/// How a player stands to the local player: the player itself, an alliance member or anyone else.
/// </summary>
public enum Faction
{
    Self,
    Ally,
    Enemy
}
