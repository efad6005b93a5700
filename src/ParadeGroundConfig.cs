/*
 * Static layout constants for parade ground formations: two normalized in-plane axes, Vector2
 * formation sizes per troop kind, formation width and length, and a cavalry step.
 */
using UnityEngine;

public class ParadeGroundConfig
{
    public static Vector3 FORMATION_DIR_X = new Vector3(293.6f, -154.8f, 0).normalized;
    public static Vector3 FORMATION_DIR_Y = new Vector3(383, 170.0f, 0).normalized;

    public static Vector2 FORMATION_INFANTRY_RANGED_ARTYCLOSE_TROOPS = new Vector2(4, 5);
    public static Vector2 FORMATION_CAVARLY_TROOPS = new Vector2(2, 4);
    public static Vector2 FORMATION_ARTYFAR = new Vector2(1, 2);

    public const float FORMATION_WIDTH = 100.0f;
    public const float FORMATION_LENGTH = 100.0f;
    public const float CAVALRY_STEP = 0.5f;
}
