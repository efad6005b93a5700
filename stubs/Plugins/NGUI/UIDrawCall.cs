// Replacement for the NGUI widget library: UIDrawCall, here only the clipping modes a panel can use.

public class UIDrawCall
{
	public enum Clipping
	{
		None = 0,
		TextureMask = 1,
		SoftClip = 3,
		ConstrainButDontClip = 4,
	}
}
