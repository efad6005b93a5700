/// <summary>
/// Reload modes beside GameEngine.LoadMode: None, the state of a game that is not reloading, which
/// no LoadMode equals.
/// </summary>
public static class EGameReloadMode
{
    public static readonly GameEngine.LoadMode? None = null;
}
