/// <summary>Whether a scout may see a benefit category ("type_status" of a scout report).</summary>
public enum LevelType
{
    Visible = 0,
    Forbidden = 1,
}
