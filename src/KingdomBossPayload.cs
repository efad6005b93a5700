/*
 * A lazily created singleton that raises OnKingdomBossFinish whenever the server's world_boss_end
 * message arrives. Initialize subscribes to the message port and Dispose unsubscribes. The message
 * data itself is not passed on to listeners.
 */
using System;

public class KingdomBossPayload
{
	private static KingdomBossPayload _instance;

	private HubPort port;

	public event Action OnKingdomBossFinish;

	public static KingdomBossPayload Instance
	{
		get
		{
			if (KingdomBossPayload._instance == null)
			{
				KingdomBossPayload._instance = new KingdomBossPayload();
			}
			return KingdomBossPayload._instance;
		}
	}

	public void Initialize()
	{
		this.port = MessageHub.inst.GetPortByAction("world_boss_end");
		this.port.AddEvent(new Action<object>(this.OnFinishHandler));
	}

	private void OnFinishHandler(object result)
	{
		if (this.OnKingdomBossFinish != null)
		{
			this.OnKingdomBossFinish();
		}
	}

	public void Dispose()
	{
		if (this.port != null)
		{
			this.port.RemoveEvent(new Action<object>(this.OnFinishHandler));
			this.port = null;
		}
	}
}
