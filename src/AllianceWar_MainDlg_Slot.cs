using UnityEngine;

/// <summary>
/// Base of the rows of the alliance war dialog's war lists (rallies, marches): Setup fills the row
/// for one record id, and the row refreshes its time every second while it is shown.
/// </summary>
public abstract class AllianceWar_MainDlg_Slot : MonoBehaviour
{
    private long _id;

    public long Id
    {
        get { return _id; }
    }

    public virtual void Setup(long id)
    {
        _id = id;
    }

    protected virtual void OnSecondTick(int serverTime)
    {
    }

    protected virtual void OnEnable()
    {
        Oscillator.Instance.secondEvent += OnSecondTick;
    }

    protected virtual void OnDisable()
    {
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecondTick;
    }
}
