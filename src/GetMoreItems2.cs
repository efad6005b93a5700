using UI;

/// <summary>
/// Buy-and-use popup for one shop item that the player lacks ("GetMoreItems2", the legend
/// experience potions), opened with a StoreBuyAndUseDialog.StoreBuyAndUseDialogParamer.
/// </summary>
public class GetMoreItems2 : StoreBuyAndUseDialog
{
}
