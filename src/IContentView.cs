/// <summary>
/// One tab page of a tabbed dialog: shown and hidden as the tabs switch, disposed when the dialog
/// closes.
/// </summary>
public interface IContentView
{
    void Show();

    void Hide();

    void Dispose();
}
