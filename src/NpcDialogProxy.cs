/*
 * Lazily created singleton that turns a list of dialog ids into a first-in, first-out queue of
 * display records, looked up in the NPC dialog config table, and hands them out one at a time.
 */
using System.Collections.Generic;

public class NpcDialogProxy
{


	public class NpcDialogData
	{
		public string name;
		public long direction = 1;
		public string image = string.Empty;
		public string content = string.Empty;
		public string ImagePath
		{
			get
			{
				return "Texture/GUI_Textures/" + this.image;
			}
		}
	}

	private static NpcDialogProxy _instance;

	private Queue<NpcDialogData> _dilags = new Queue<NpcDialogData>();

	public static NpcDialogProxy Instance
	{
		get
		{
			if (_instance == null) {
				_instance = new NpcDialogProxy ();
			}
			return _instance;
		}
	}

	public void Setup(List<long> dilagIds)
	{
		// Setup replaces any lines still queued. Ids with no config entry are skipped without
		// notice.
		_dilags.Clear ();
		for(int i = 0 , count = dilagIds.Count; i < count; i++)
		{
			long id = dilagIds[i];
			NpcDialogInfo info = ConfigManager.inst.DB_NpcDialog.GetData(id);
			if(info != null)
			{
				NpcDialogData data = new NpcDialogData();
				data.name = info.LocalName;
				data.image = info.Image;
				data.content = info.LocalDialogue;
				// Only the exact string "left" maps to 1. Every other position value, including
				// null, becomes -1, which the popup shows on the right.
				data.direction = info.NpcPosition == "left" ? 1 : -1;
				_dilags.Enqueue(data);
			}
		}
	}

	public bool HasNext()
	{
		return _dilags.Count > 0;
	}

	public NpcDialogData Next(){

		if(HasNext())
		{
			return _dilags.Dequeue();
		}
		return null;
	}
}
