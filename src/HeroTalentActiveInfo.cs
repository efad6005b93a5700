/// <summary>
/// An active talent row. ConfigHeroTalentActive stores it at index activeSlotId, and a default
/// instance fills any empty slot.
/// </summary>
public class HeroTalentActiveInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string ID;

    [ConfigAttribute(Name = "skill_id")]
    public long skillId;

    [ConfigAttribute(Name = "active_slot_id")]
    public int activeSlotId;

    [ConfigAttribute(Name = "priority")]
    public int priority;

    [ConfigAttribute(Name = "description")]
    public string description;
}
