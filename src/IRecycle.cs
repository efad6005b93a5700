/// <summary>
/// Objects that PrefabManagerEx reuses: OnInitialize runs when the object is handed out,
/// OnFinalize when it goes back to the pool.
/// </summary>
public interface IRecycle
{
    void OnInitialize();

    void OnFinalize();
}
