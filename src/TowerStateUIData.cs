/*
 * Supplies StateUIBaseData with a tower's values by reading a WonderTowerData placed in Data. The
 * tower's own StateChangeTime drives the countdown instead of the wonder's.
 */
using System;
using DB;

public class TowerStateUIData : StateUIBaseData
{
    private WonderTowerData _tower;

    public TowerStateUIData()
    {

    }

    public override StateUIBaseData.DataType Type
    {
        get
        {
            return DataType.Tower;
        }
    }

    public override string Title
    {
        get
        {
            // Only Title checks for a missing tower; the other overrides read Tower directly.
            if (Tower != null)
            {
                return Tower.Name;
            }
            return string.Empty;
        }
    }

    public override long WorldId
    {
        get
        {
            return Tower.WORLD_ID;
        }
    }

    protected override long OccupyUserId
    {
        get
        {
            return Tower.OWNER_UID;
        }
    }

    protected override long OccupyAllianceId
    {
        get
        {
            return Tower.OWNER_ALLIANCE_ID;
        }
    }

    public override int RemainTime
    {
        get
        {
            int remainTime = ((int)Tower.StateChangeTime - NetServerTime.inst.ServerTimestamp);
            if (remainTime < 0)
            {
                remainTime = 0;
            }
            return remainTime;
        }
    }
    
    private WonderTowerData Tower
    {
        get
        {
            // The cast is retried while it yields null. After the first non-null result the value
            // is kept, even if Data is replaced later.
            if (_tower == null)
            {
                _tower = Data as WonderTowerData;
            }
            return _tower;
        }
    }
    
}
