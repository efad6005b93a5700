using System.Threading;

/// <summary>
/// Makes ids for things the client creates itself (fake items, local events, skill effects). They
/// count down from -1 per kind, so they never meet the server's positive ids.
/// </summary>
public static class ClientIdCreater
{
	public enum IdType
	{
		ITEM,
		EVENT,
		SKILL_EFFECT
	}

	static long[] _last = new long[3];

	public static long CreateLongId(IdType type)
	{
		return Interlocked.Decrement(ref _last[(int)type]);
	}
}
