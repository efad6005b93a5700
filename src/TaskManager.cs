using System.Collections.Generic;

/// <summary>Runs the added BaseTasks one step per frame (on the Oscillator's tick) until each is done.</summary>
public class TaskManager
{
    private static TaskManager _instance;

    public static TaskManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new TaskManager();
            return _instance;
        }
    }

    private readonly List<BaseTask> _tasks = new List<BaseTask>();
    private bool _running;

    public void Initialize()
    {
        if (_running)
            return;
        _running = true;
        Oscillator.Instance.updateEvent += OnUpdate;
    }

    public void Add(BaseTask task)
    {
        if (task != null)
            _tasks.Add(task);
    }

    void OnUpdate(double delta)
    {
        for (int i = _tasks.Count - 1; i >= 0; i--)
        {
            _tasks[i].Step();
            if (_tasks[i].IsDone)
                _tasks.RemoveAt(i);
        }
    }

    public void Dispose()
    {
        _tasks.Clear();
        if (_running && Oscillator.IsAvailable)
            Oscillator.Instance.updateEvent -= OnUpdate;
        _running = false;
    }
}
