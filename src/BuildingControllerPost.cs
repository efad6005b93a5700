/*
 * Shows timer chest state on the post building: each second, OnSecond copies the manager's ready
 * flag and remaining time onto the chest animation object and the countdown text. Clicking opens
 * the timer chest popup. The tick handler is added in InitBuilding, run from OnEnable, and removed
 * in OnDisable and Dispose.
 */
using UnityEngine;

public class BuildingControllerPost : BuildingControllerNew
{
    public void OnBuildingClick()
    {
        timerChestManager.OpenTimerChestPopup();
    }

    /// <summary>
    /// Starts true, so the false assigned in InitBuilding differs and hides the chest object.
    /// </summary>
    private bool _prepare = true;
    //准备完毕;
    private bool prepare
    {
        get { return _prepare; }
        set
        {
            // The object is toggled only when the value changes.
            if (value != _prepare)
            {
                _prepare = value;
                postChestArrived.gameObject.SetActive(value);
            }
        }
    }

    public void OnSecond(int serverTime)
    {
        prepare = timerChestManager.isPrepare;
        // Set again every tick, whether or not the setter changed it.
        postChestArrived.gameObject.SetActive(prepare);
        postArriveTime.text = Utils.FormatTime(timerChestManager.leftTime, false, false, true);
        // The countdown is hidden once leftTime reaches 0.
        postArriveTime.gameObject.SetActive(0 != timerChestManager.leftTime);
    }

    public TimerChestManager timerChestManager;

    public Animation postChestArrived;

    public TextMesh postArriveTime;

    #region UNITY LIFE CIRCLE

    public void OnEnable()
    {
        // Runs on every enable, so the subscription check in InitBuilding keeps a second handler
        // from being added.
        InitBuilding();
    }

    public void OnDisable()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }
    #endregion
    #region OVERRIDE
    public override void InitBuilding()
    {
        base.InitBuilding();

        timerChestManager.Init();

        //加载成功后调整下,防止在没有加载出来前计时已经结束造成的影响
        prepare = false;
        // Guards against adding OnSecond twice across repeated enables.
        if (!Oscillator.Instance.HasSecondEvent(OnSecond))
        {
            Oscillator.Instance.secondEvent += OnSecond;
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }
    #endregion
}
