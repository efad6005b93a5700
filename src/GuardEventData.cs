/// <summary>
/// One timed event of a battle animation script: at Time seconds into the take, play an effect
/// (Type "vfx": effect path under the skills folder, on the named child node or the player),
/// a sound ("sfx": sound name) or shake the room ("shake").
/// </summary>
public class GuardEventData
{
    public const string TYPE_VFX = "vfx";
    public const string TYPE_SFX = "sfx";
    public const string TYPE_SHAKE = "shake";

    public float Time;
    public string Type = string.Empty;
    public string Param = string.Empty;
    public string Node = string.Empty;
    public float Duration = 1f;
}
