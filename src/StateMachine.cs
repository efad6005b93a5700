using System.Collections.Generic;

/// <summary>
/// The states of a dragon knight battle player (idle, attack, spell, under attack, enhance,
/// death): one is current, SetState switches by name (leaving the old one, entering the new one),
/// and Process runs the current one every frame.
/// </summary>
public class StateMachine
{
    private Dictionary<string, GuardState> _states = new Dictionary<string, GuardState>();
    private GuardState _current;

    public GuardState CurrentState
    {
        get { return _current; }
    }

    public string CurrentStateName
    {
        get { return _current != null ? _current.Name : string.Empty; }
    }

    public void AddState(GuardState state)
    {
        if (state != null)
            _states[state.Name] = state;
    }

    public void SetState(string name, object param = null)
    {
        GuardState next;
        if (!_states.TryGetValue(name, out next))
            return;
        if (_current != null)
            _current.Exit();
        _current = next;
        _current.Enter(param);
    }

    public void Process()
    {
        if (_current != null)
            _current.Process();
    }

    public void Dispose()
    {
        if (_current != null)
            _current.Exit();
        _current = null;
        _states.Clear();
    }
}
