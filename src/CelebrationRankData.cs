/*
 * Holds one player's celebration ranking entry: user id, weekly and all-time celebration totals,
 * name, portrait and icon, filled from a server Hashtable by Decode.
 */
using UnityEngine;
using System.Collections;
using DB;

public class CelebrationRankData
{
	public long uid;
	public long weekCelebrate;
	public long historyCelebrate;
	public string name;
	public string portrait;
	public string icon;

	public void Decode (Hashtable data)
	{
		// A null table returns at once and leaves every field as it was.
		if (data == null)
			return;
		DatabaseTools.UpdateData (data, "uid", ref uid);
		DatabaseTools.UpdateData (data, "week_celebrate", ref weekCelebrate);
		DatabaseTools.UpdateData (data, "history_celebrate", ref historyCelebrate);
		DatabaseTools.UpdateData (data, "name", ref name);
		DatabaseTools.UpdateData (data, "portrait", ref portrait);
		DatabaseTools.UpdateData (data, "icon", ref icon);
	}
}
