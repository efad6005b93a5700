/// <summary>
/// Runs background tasks (BaseTask) between Initialize and Dispose. The code base gives it none, so
/// there is nothing to start or stop.
/// </summary>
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

    public void Initialize()
    {
    }

    public void Dispose()
    {
    }
}
