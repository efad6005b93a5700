/*
 * Draws the alliance celebration progress bar. It shows one slot per reward step, a slider placed
 * between steps by the alliance's points, the alliance and personal point totals, and a countdown
 * to the reset time that refreshes every second. Show clears old slots, rebuilds them, lays them
 * out, fills the labels and then subscribes to the one-second tick; Hide clears the slots and
 * unsubscribes. Step configuration comes from the summoned servant's row, or from a default row
 * when none is summoned.
 */
using System.Collections.Generic;
using UnityEngine;
using DB;

public class ValhallaCelebrationProgressView : MonoBehaviour
{
    [SerializeField]
    UILabel _labelCurrentScore;
    [SerializeField]
    UILabel _labelResetTime;
    [SerializeField]
    UISlider _slider;
    [SerializeField]
    UIScrollView _scrollView;
    [SerializeField]
    UIGrid _grid;
    [SerializeField]
    GameObject _itemPrefab;

    Dictionary<int, ValhallaCelebrationProgressSlot> _itemDict = new Dictionary<int, ValhallaCelebrationProgressSlot>();
    GameObjectPool _itemPool = new GameObjectPool();

    /// <summary>
    /// Reused by OnSecond on each tick for the countdown placeholder.
    /// </summary>
    Dictionary<string, string> _timeParam = new Dictionary<string, string>();

    public void Show()
    {
        ClearData();
        UpdateUI();
        Reposition();
        UpdateMainUI();
        // Removing before adding keeps one tick subscription when Show runs again without Hide, as
        // the dialog's refresh does.
        RemoveEventHandler();
        AddEventHandler();
    }

    public void Hide()
    {
        ClearData();
        RemoveEventHandler();
    }

    void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSecond;
    }

    void RemoveEventHandler()
    {
        Oscillator.Instance.secondEvent -= OnSecond;
    }

    void OnSecond(int time)
    {
        // Seconds left are the reset timestamp minus the server time; the value is formatted and
        // rebuilt into the label on each tick.
        int time_left = ValhallaPayload.Instance.ValhallaCelebrationResetTime - NetServerTime.inst.ServerTimestamp;
        _timeParam.Clear();
        _timeParam.Add("0", Utils.FormatTime(time_left, true, false, true));
        _labelResetTime.text = I2.Loc.ScriptLocalization.GetWithPara("alliance_hero_hall_reset_time_status", _timeParam, true);
    }

    void UpdateUI()
    {
        ValhallaAllianceCelebrationMainInfo mainInfo = null;
        if (PlayerData.inst.allianceData != null && PlayerData.inst.allianceData.servantId > 0)
        {
            mainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get(PlayerData.inst.allianceData.servantId);
        }
        else
        {
            mainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get("celebration_default");
        }

        if (mainInfo != null)
        {
            int index = 0;
            // UpdateUI only adds slots, so it relies on Show calling ClearData first; otherwise
            // index 0 would already be in _itemDict.
            foreach (var pair in mainInfo.StepRewardDict)
            {
                var item = GenerateSlot();
                item.SetData(pair.Key);
                _itemDict.Add(index++, item);
            }

            if (PlayerData.inst.allianceData != null)
            {
                int maxStep = mainInfo.StepScoreDict.Count;
                int currentStep = ValhallaPayload.Instance.GetCelebrationCurrentStep(PlayerData.inst.allianceData.celebrationPoint);
                float currentPercent = ValhallaPayload.Instance.GetCelebrationCurrentPercent(PlayerData.inst.allianceData.celebrationPoint);
                // Each step occupies 1/(maxStep-1) of the slider, so the in-step percent is scaled
                // to that width.
                if (maxStep > 1)
                {
                    currentPercent /= (maxStep - 1);
                }

                // For example, with 5 steps, current step 3 and an in-step percent of 0.5: 0.5/4 =
                // 0.125, and the value is 2/4 + 0.125 = 0.625. A step of 0, or fewer than two
                // steps, leaves the slider at 0.
                _slider.value = currentStep > 0 && maxStep > 1 ? (currentStep - 1) * 1.0f / (maxStep - 1) + currentPercent : 0;
            }
        }
    }

    void UpdateMainUI()
    {
        if (PlayerData.inst.allianceData != null)
        {
            Dictionary<string, string> p = new Dictionary<string, string>();
            p.Add("0", PlayerData.inst.allianceData.celebrationPoint.ToString());
            // Personal points default to 0 when the player has no celebration record for this
            // alliance.
            UserAllianceCelebrationData celebrationContribution = DBManager.inst.DB_UserAllianceCelebration.Get(PlayerData.inst.uid, PlayerData.inst.allianceId);
            if (celebrationContribution != null)
            {
                p.Add("1", celebrationContribution.Point.ToString());
            }
            else
            {
                p.Add("1", "0");
            }
            _labelCurrentScore.text = I2.Loc.ScriptLocalization.GetWithPara("alliance_hero_hall_points_status", p, true);

            // Filled here as well, so the countdown shows before the first tick arrives.
            int time_left = ValhallaPayload.Instance.ValhallaCelebrationResetTime - NetServerTime.inst.ServerTimestamp;
            p.Clear();
            p.Add("0", Utils.FormatTime(time_left, true, false, true));
            _labelResetTime.text = I2.Loc.ScriptLocalization.GetWithPara("alliance_hero_hall_reset_time_status", p, true);
        }
    }

    void ClearData()
    {
        foreach (var pair in _itemDict)
        {
            GameObject go = pair.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    void Reposition()
    {
        _grid.repositionNow = true;
        _grid.Reposition();
        _scrollView.ResetPosition();
    }

    ValhallaCelebrationProgressSlot GenerateSlot()
    {
        _itemPool.Initialize(_itemPrefab, _grid.gameObject);
        var go = _itemPool.AddChild(_grid.gameObject);
        go.SetActive(true);
        var item = go.GetComponent<ValhallaCelebrationProgressSlot>();
        return item;
    }
}
