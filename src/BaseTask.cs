/// <summary>A piece of background work run by TaskManager until it says it is done.</summary>
public class BaseTask
{
    public bool IsDone { get; protected set; }

    /// <summary>One step of the work, once per frame; sets IsDone when finished.</summary>
    public virtual void Step()
    {
        IsDone = true;
    }
}
