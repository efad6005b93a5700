/// <summary>
/// Plain holder for a march slot's kind (Rally, DarkKnight or None), its defense, owner, target and
/// speed-up flags, and a dragon skill type string.
/// </summary>
public class MarchSlotControlData
{
    public enum DataType
    {
        Rally,
        DarkKnight,
        None
    }

    public DataType Type { get; set; }
    public bool IsDefense { get; set; }
    public bool IsOwner { get; set; }
    public bool IsTarget { get; set; }
    public string DragonSkillType { get; set; }
    public bool CanSpeedUp { get; set; }
}
