/*
 * Player and march fields for PlayerWithMarchInfoComponent; the kingdom, coordinates and end time
 * are kept as strings that the component parses.
 */
using UnityEngine;

public class PlayerWithMarchInfoComponentData : IComponentData {

    public string user_name;
    public string portrait;
    public string icon;
    public int lord_title;
    public string acronym;
    public string k;
    public string x;
    public string y;
    public string end_x;
    public string end_y;
    public string end_time;
    public int npc_uid;
}
