/*
 * Supplies StateUIBaseData with the main wonder's values from a WonderData placed in Data, and
 * uses a fixed localized title.
 */
using UnityEngine;
using System;
using I2.Loc;
using DB;

public class WonderStateUIData : StateUIBaseData
{
    private WonderData _wonder;
   
    public WonderStateUIData()
    {
        
    }

    public override StateUIBaseData.DataType Type
    {
        get
        {
            return DataType.Avalon;
        }
    }

    public override string Title
    {
        get
        {
            return I2.Loc.ScriptLocalization.Get("throne_wonder_name", true);
        }
    }

    public override long WorldId
    {
        get
        {
            return Wonder.WORLD_ID;
        }
    }

    protected override long OccupyUserId
    {
        get
        {
            // While the wonder is "protected", the occupant shown is the king; in any other state
            // it is the owner. OccupyAllianceId follows the same rule.
            if (Wonder.State == "protected")
            {
                return Wonder.KING_UID;
            }
            return Wonder.OWNER_UID;
        }
    }

    protected override long OccupyAllianceId
    {
        get
        {
            if (Wonder.State == "protected")
            {
                return Wonder.KING_ALLIANCE_ID;
            }
            return Wonder.OWNER_ALLIANCE_ID;
        }
    }

    private WonderData Wonder
    {
        get
        {
            // The cast is retried while it yields null, and the first non-null result is kept.
            if (_wonder == null)
            {
                _wonder = Data as WonderData;
            }
            return _wonder;
        }
    }
}
