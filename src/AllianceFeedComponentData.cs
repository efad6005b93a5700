/*
 * Holds one alliance log entry's type, parameters, time and map position.
 */
using System.Collections;

public class AllianceFeedComponentData : IComponentData
{
    public string type;

    public ArrayList data;

    public string time;

    public Hashtable pos;
}
