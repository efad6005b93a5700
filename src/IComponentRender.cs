/// <summary>
/// A component that draws itself from an IComponentData (see ComponentRenderBase).
/// </summary>
public interface IComponentRender
{
    void FeedData(IComponentData data);

    void Init();

    void Dispose();
}
