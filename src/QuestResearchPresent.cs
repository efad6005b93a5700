/*
 * Shows research progress with IconType 1. Quests use the base Refresh, and other types compare
 * ResearchManager's completed count with Count, clamped.
 */
using DB;

public class QuestResearchPresent : BasePresent
{
	public override int IconType
	{
		get
		{
			return 1;
		}
	}

	public override void Refresh()
	{
		if (Data.Type == PresentData.DataType.Quest)
		{
			base.Refresh();
		}
		else
		{
			long formulaCount = Count;
			long ret = ResearchManager.inst.CompleteCount;
			if (ret > formulaCount)
			{
				ret = formulaCount;
			}
			base.ProgressValue = ret / (float)formulaCount;
			base.ProgressContent = ret + "/" + formulaCount;
		}
	}
}
