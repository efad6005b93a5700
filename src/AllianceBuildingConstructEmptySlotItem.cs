/*
 * Sends a reinforcement to the map's current tile when an empty slot's Join is called, passing its
 * isAcMarch flag.
 */
using I2.Loc;
using Snapshot;
using UnityEngine;


public class AllianceBuildingConstructEmptySlotItem : MonoBehaviour
{
    public bool isAcMarch;

    // * * * * * * * * * * * * * * * * * * * * * * * * *
    // Other Functions (Private and Public)

    public void Join()
    {
        PVPSystem.Instance.Controller.ReinforceCurTile(this.isAcMarch);
    }
}
