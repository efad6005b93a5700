/// <summary>
/// Holds the per-entry fields that presents read: icon image and folder, reward icon, target count,
/// and the formula naming the stat to track. Type selects how some presents measure progress.
/// </summary>
public class PresentData
{
    public enum DataType
    {
        None = 0,
		Quest = 1,
		Achievement = 2,
        AllianceAchievement = 3,
    }

    #region Properties

    public string ImageParentPath { get; set; }
    public long ConfigID { get; set; }
    public DataType Type { get; set; }
    public string RewardIcon { get; set; }
    public long DataID { get; set; }
    public long Count { get; set; }
    public string Image { get; set; }
    public string Formula { get; set; }
    public string TexturePath { get; set; }

    #endregion
}
