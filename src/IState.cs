/// <summary>
/// A state of a state machine: entered once, processed every frame while current, exited once.
/// </summary>
public interface IState
{
    string Key { get; }

    void OnEnter();

    void OnProcess();

    void OnExit();
}
