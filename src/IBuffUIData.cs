/// <summary>
/// A boost or buff entry as the boost screens show it (BuffUIData and its subclasses).
/// </summary>
public interface IBuffUIData
{
    string Icon { get; set; }

    string Name { get; set; }

    string IconPath { get; set; }

    string Desc { get; set; }

    object Data { get; set; }

    string Title { get; }

    BoostCategory Category { get; }

    BoostType Type { get; }

    bool ListenerClick();

    string GetRemainDesc();

    void OnMenuItemClick();

    void Refresh();

    long RemainTime();

    bool IsRunning();

    float GetProgressValue();

    long GetLeftCdTime();
}
