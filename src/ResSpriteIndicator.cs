/*
 * Decides which of three child markers shows over a resource tile. GetState maps the tile's owner
 * to Mine, Ally or Enemy. UpdateUI stores that state, switches on the matching child and switches
 * the other two off. CanHaveIndicator is the static gate for which tiles get the marker at all.
 */
using UnityEngine;
using DB;

/// <summary>
/// Marker over a resource tile that someone gathers: the player's own troops, an ally's or an
/// enemy's (one child object each).
/// </summary>
public class ResSpriteIndicator : SpriteIndicator
{
    public enum State
    {
        None,
        Mine,
        Ally,
        Enemy
    }

    public GameObject m_Mine;
    public GameObject m_Ally;
    public GameObject m_Enemy;

    State m_State = State.None;

    public State CurrentState
    {
        get { return m_State; }
    }

    public static bool CanHaveIndicator(TileData tile)
    {
        return tile != null && tile.IsResourceType;
    }

    public static State GetState(TileData tile)
    {
        // An OwnerID of 0 means nobody holds the tile, so UpdateUI hides every marker.
        if (tile == null || tile.OwnerID == 0)
        {
            return State.None;
        }
        switch (PlayerData.GetFaction(tile.OwnerID, tile.AllianceID))
        {
            case Faction.Self:
                return State.Mine;
            case Faction.Ally:
                return State.Ally;
            // Any faction other than Self or Ally counts as an enemy.
            default:
                return State.Enemy;
        }
    }

    public override void UpdateUI(TileData tile)
    {
        m_State = GetState(tile);
        SetActive(m_Mine, m_State == State.Mine);
        SetActive(m_Ally, m_State == State.Ally);
        SetActive(m_Enemy, m_State == State.Enemy);
    }

    public override void OnFinalize()
    {
        // The state is reset so that a reused indicator starts with no state.
        base.OnFinalize();
        m_State = State.None;
    }

    static void SetActive(GameObject go, bool active)
    {
        if (go != null)
        {
            go.SetActive(active);
        }
    }
}
