/*
 * Sends the dragon's collect, rename and skill-upgrade requests through ports that Initialize
 * looks up once. Each public method builds a Hashtable of post fields and hands it to Send, which
 * passes on only successful replies.
 */
using System;
using System.Collections;

/// <summary>
/// The dragon's server actions (collect the hatched dragon, rename it, upgrade a skill); each
/// callback is called with the reply data on success only.
/// </summary>
public class DragonAPI
{
    /// <summary>
    /// Null until Initialize runs, so Initialize must be called before any request method;
    /// otherwise Send calls SendRequest on a null port and throws.
    /// </summary>
    private HubPort _collectPort;
    private HubPort _renamePort;
    private HubPort _upgradeSkillPort;

    public void Initialize()
    {
        _collectPort = MessageHub.inst.GetPortByAction(PortType.COLLECT_DRAGON);
        _renamePort = MessageHub.inst.GetPortByAction(PortType.DRAGON_RENAME);
        _upgradeSkillPort = MessageHub.inst.GetPortByAction(PortType.DRAGON_UPGRADE_SKILL);
    }

    public void CollectDragon(long buildingId, Action<object> callback)
    {
        Hashtable postData = new Hashtable();
        // The city id is read from CityManager when the request is made, so it names whatever city
        // is current at that moment.
        postData["city_id"] = CityManager.inst.GetCityID();
        postData["building_id"] = buildingId;
        Send(_collectPort, postData, callback);
    }

    public void Rename(string name, Action<object> callback)
    {
        Hashtable postData = new Hashtable();
        postData["name"] = name;
        Send(_renamePort, postData, callback);
    }

    public void UpgradeSkill(long skillId, Action<object> callback)
    {
        Hashtable postData = new Hashtable();
        postData["skill_id"] = skillId;
        Send(_upgradeSkillPort, postData, callback);
    }

    static void Send(HubPort port, Hashtable postData, Action<object> callback)
    {
        // A failed reply and a null callback both end in nothing, so the caller gets no sign of
        // failure. The trailing true is passed to SendRequest unchanged.
        port.SendRequest(postData, (bool success, object data) =>
        {
            if (success && callback != null)
            {
                callback(data);
            }
        }, true);
    }
}
