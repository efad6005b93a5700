namespace DB
{
	/// <summary>
	/// Base of the rows the server sends: remembers the time of the last applied update so that an
	/// older message never overwrites newer data.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	public class BaseData
	{
		protected long _updateTime;

		public long UpdateTime
		{
			get { return _updateTime; }
		}

		/// <summary>
		/// True when data stamped with updateTime is not older than what the row holds.
		/// </summary>
		public bool CheckUpdateTime(long updateTime)
		{
			return updateTime >= _updateTime;
		}

		/// <summary>
		/// Accepts data stamped with updateTime when it is not older, and records its time.
		/// </summary>
		public bool CheckAndResetUpdateTime(long updateTime)
		{
			if (updateTime < _updateTime)
				return false;
			_updateTime = updateTime;
			return true;
		}
	}
}
