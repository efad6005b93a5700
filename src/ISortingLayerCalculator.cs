/// <summary>
/// Gives the sorting layer a map object's renderers draw in (it depends on where the object sits
/// in the view).
/// </summary>
public interface ISortingLayerCalculator
{
    int GetSortingLayerID();

    string GetSortingLayerName();
}
