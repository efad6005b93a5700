/*
 * Count selector bar that is disabled when its maximum is zero. Its bar value is count divided by
 * maximum, and a zero maximum shows empty instead of dividing.
 */
using UnityEngine;

public class AllianceTechSpeedUpProgressBar : StandardProgressBar
{
	public override void Init(long initcount, long maxcount)
	{
		maxCount = maxcount;
        if (0 == maxCount)
            Enabled(false);
        else
            Enabled(true);
		CurrentCount = initcount;
	}

	protected override void UpdateBarUI(long count)
	{
		if (maxCount == 0)
			bar.value = 0;
		else
			bar.value = count / (float)maxCount;
	}
}
