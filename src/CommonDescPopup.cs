using UI;

/// <summary>
/// Title and description text of a skill and the like ("CommonDescPopup"), opened with a
/// CommonDetailDlg.Parameter.
/// </summary>
public class CommonDescPopup : CommonDetailDlg
{
}
