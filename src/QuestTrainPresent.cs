/*
 * Shows training progress with IconType 1, always through UseStats.
 */
using DB;

public class QuestTrainPresent : BasePresent
{
	public override int IconType
	{
		get
		{
			return 1;
		}
	}

	public override string TexturePath
	{
		get
		{
			string formula = Formula;
			// The five listed formulas keep the base texture folder, and any other formula takes
			// its image from "Texture/Unit/".
			if (formula == "infantry" || formula == "ranged" || formula == "cavalry" || formula == "siege" || formula == "trap")
			{
				return base.TexturePath;
			}
			return "Texture/Unit/";
		}
	}

	public override void Refresh()
	{
		UseStats();
	}
}
