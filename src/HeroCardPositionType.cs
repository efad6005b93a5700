/// <summary>
/// The kind of parliament position a hero card fills (config "position_type"); military heroes
/// are the ones that go with marches (rallies show the type-2 heroes).
/// </summary>
public enum HeroCardPositionType
{
    Civil = 1,
    Military = 2,
}
