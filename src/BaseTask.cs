/// <summary>A piece of background work for TaskManager (the splash screen's AsynTask derives from it).</summary>
public class BaseTask
{
}
