/// <summary>
/// Warning of a disabled circle button: the localization id of the toast it shows when tapped.
/// </summary>
public class WarningPara
{
    public string titleId;

    public string contentId;
}
