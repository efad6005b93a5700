public class BenefitCalcInfo
{
	/// <summary>
	/// Codes naming which formula a benefit uses; 3 applies both 1 and 2.
	/// </summary>
	public struct Formula
	{
		public const int FORMULA_1 = 1;	// 累加所有效果之前
		public const int FORMULA_2 = 2;	// 累加所有效果之后
		public const int FORMULA_3 = 3;	// 上述两种都需要
		public const int FORMULA_4 = 4;	// 除法公式
	}

	public long internalId;
	public string ID;
	public int formula;
	public string[] param1;
	public string[] param2;

	public static char[] paramSeperateChar = new char[] { ',' };

	/// <summary>
	/// Benefits the formula1.
	/// </summary>
	/// <returns>The formula1.</returns>
	/// <param name="baseValue">Base value.</param>
	/// <param name="p1">P1.</param>
	/// <param name="p2">P2.</param>
	public static float BenefitFormula1(float baseValue, float p1, float p2)
	{
		return baseValue / (1f + p1) - p2;
	}

	/// <summary>
	/// Benefits the formula2.
	/// </summary>
	/// <returns>The formula2.</returns>
	/// <param name="baseValue">Base value.</param>
	/// <param name="p1">P1.</param>
	/// <param name="p2">P2.</param>
	public static float BenefitFormula2(float baseValue, float p1, float p2)
	{
		return baseValue * (1f + p1) + p2;
	}

	/// <summary>
	/// Benefits the formula4.
	/// </summary>
	/// <returns>The formula4.</returns>
	/// <param name="baseValue">Base value.</param>
	/// <param name="p1">P1.</param>
	/// <param name="p2">P2.</param>
	public static float BenefitFormula4(float baseValue, float p1, float p2)
	{
		return baseValue / (1f + p1) * (1f + p2);
	}
}
