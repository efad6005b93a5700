using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The player's anniversary store state: gold paid during the event, the free token items earned
/// and already received, and the purchases left per package, decoded from the "anniversary:*"
/// replies and the "anniversary_package" push.
/// </summary>
public class AnniversaryIapData
{
    private long _payGoldNum;
    private long _canReceivePropsNum;
    private long _haveReceivedPropsNum;
    private Dictionary<long, long> _packageDict = new Dictionary<long, long>();

    public long PayGoldNum
    {
        get { return _payGoldNum; }
    }

    public long CanReceivePropsNum
    {
        get { return _canReceivePropsNum; }
    }

    public long HaveReceivedPropsNum
    {
        get { return _haveReceivedPropsNum; }
    }

    /// <summary>
    /// Package id to the purchases left.
    /// </summary>
    public Dictionary<long, long> PackageDict
    {
        get { return _packageDict; }
    }

    /// <summary>
    /// Reads "pay_gold", "can_receive", "received" and "packages" ({package id: purchases left}).
    /// Missing keys keep their values.
    /// </summary>
    public void Decode(Hashtable data)
    {
        if (data == null)
            return;
        DB.DatabaseTools.UpdateData(data, "pay_gold", ref _payGoldNum);
        DB.DatabaseTools.UpdateData(data, "can_receive", ref _canReceivePropsNum);
        DB.DatabaseTools.UpdateData(data, "received", ref _haveReceivedPropsNum);
        Hashtable packages = data.ContainsKey("packages") ? data["packages"] as Hashtable : null;
        if (packages != null)
        {
            foreach (object key in packages.Keys)
            {
                long id;
                long left = 0;
                if (long.TryParse(key.ToString(), out id) && DB.DatabaseTools.UpdateData(packages[key], ref left))
                    _packageDict[id] = left;
            }
        }
    }
}
