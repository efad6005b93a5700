using UnityEngine;

/// <summary>
/// The dragon knight dungeon's scene root (its prefab under the system folder): the battle HUD,
/// the maze room HUD and the battle scene the fights are shown in.
/// </summary>
public class DragonKnightController : MonoBehaviour
{
    public const string ASSET_PATH = DragonKnightUtils.SYSTEM_PATH + "DragonKnightController";

    public DragonKnightBattleHud BattleHud;
    public DragonKnightMazeHud RoomHud;
    public DragonKnightBattleScene BattleScene;
}
