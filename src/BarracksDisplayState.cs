/// <summary>
/// Which of the two troop views the barracks shows; BarracksManager toggles between them.
/// </summary>
public enum BarracksDisplayState
{
    ZERO,
    ONE,
}
