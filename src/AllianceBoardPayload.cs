/*
 * Plain record for one board comment. Decode copies the fields from a server Hashtable through
 * DatabaseTools.UpdateData, reading lordTitleId from the "lord_title" key while every other key
 * matches its field name.
 */
using System.Collections;

using DB;

public class AllianceBoardPayload
{
	public long uid;
    public long portrait;
	public string name;
	public string content;	
	public long ctime;
	public string icon;
    public long lordTitleId;

	public void Decode( object data )
	{
		Hashtable hashtable = data as Hashtable;
		DatabaseTools.UpdateData(hashtable, "uid", ref uid);
        DatabaseTools.UpdateData(hashtable, "portrait", ref portrait);
		DatabaseTools.UpdateData(hashtable, "name", ref name);
		DatabaseTools.UpdateData(hashtable, "content", ref content);
		DatabaseTools.UpdateData(hashtable, "ctime", ref ctime);
		DatabaseTools.UpdateData(hashtable, "icon", ref icon);
        DatabaseTools.UpdateData(hashtable, "lord_title", ref lordTitleId);
	}
}
