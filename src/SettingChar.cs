/// <summary>Ids of the player's on/off settings (UserData.IsSettingOn).</summary>
public enum SettingChar
{
    /// <summary>Others may see the player's hero equipment.</summary>
    swithchar_heroEquipment = 1,
}
