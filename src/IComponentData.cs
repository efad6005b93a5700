/// <summary>
/// Data fed to a component renderer (ComponentRenderBase.FeedData); each renderer has its own
/// data class.
/// </summary>
public interface IComponentData
{
}
