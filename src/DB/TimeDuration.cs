namespace DB
{
	/// <summary>
	/// A span of server time with its length and reciprocal, for progress bars.
	/// </summary>
	public class TimeDuration
	{
		public long startTime;
		public long endTime;
		public long duration;
		public float oneOverTimeDuration;

		public void Set(long start, long end)
		{
			startTime = start;
			endTime = end;
			duration = end > start ? end - start : 0;
			oneOverTimeDuration = duration > 0 ? 1f / duration : 0f;
		}
	}
}
