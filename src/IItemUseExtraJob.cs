/// <summary>Something more an item does once used (ItemBag.ExecuteExtraJob).</summary>
public interface IItemUseExtraJob
{
    void Execute();
}
