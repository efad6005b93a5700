/*
 * A minimap list entry for one opposing alliance that the player can pick for tracking. Clicking a
 * slot first clears the highlight and tracked mark on every sibling slot under the same parent,
 * then marks itself. It then asks the war payload to load that alliance's track. On success, the
 * minimap shows the enemy, the payload records the tracked alliance, and OnAllianceTracked fires
 * unless the click was a default one.
 */
using System;
using UnityEngine;
using DB;

public class AllianceWarMiniMapTrackSlot : MonoBehaviour
{
    [SerializeField] private UILabel _labelTrackedName;
    [SerializeField] private UISprite _spriteTracked;

    public long OppAllianceId
    {
        get
        {
            if (_oppAllianceData != null)
            {
                return _oppAllianceData.allianceId;
            }
            // 0 is returned when no alliance data has been set.
            return 0;
        }
    }

    private Color _originColor;
    /// <summary>
    /// Color channels run from 0 to 1, so the byte values 235, 137 and 0 are divided by 255.
    /// </summary>
    private Color _clickColor = new Color(235.0f / 255.0f, 137.0f / 255.0f, 0.0f);
    private AllianceData _oppAllianceData;

    public Action<AllianceData> OnAllianceTracked;

    private bool _isTracked;

	public void SetData(AllianceData oppAllianceData, bool isTracked = false)
    {
        _oppAllianceData = oppAllianceData;
        // The label's color at this moment is kept for ResetColor, so calling SetData while the
        // slot is highlighted would keep the highlight as the reset color.
        _originColor = _labelTrackedName.color;
        _isTracked = isTracked;
        UpdateUI();
    }

    public void OnTrackSlotClicked(bool defaultTracked = false)
    {
        if (_oppAllianceData == null)
        {
            return;
        }

        // The highlight and tracked mark are set before the request returns, and they stay set if
        // it fails.
        ResetAllColor();
        SetColor();
        ResetAllTrackedStatue();
        SetTrackedStatus(true);

        AllianceWarPayload.Instance.LoadTrack(_oppAllianceData.allianceId, (ret, data) =>
        {
            if (ret)
            {
                MiniMapSystem.Instance.ShowAllianceWarEnemy();
                AllianceWarPayload.Instance.SetTrackedAlliance(_oppAllianceData.allianceId);
                if (OnAllianceTracked != null && !defaultTracked)
                {
                    OnAllianceTracked(_oppAllianceData);
                }
            }
        });
    }

    public void SetColor()
    {
        _labelTrackedName.color = _clickColor;
    }

    public void ResetColor()
    {
        _labelTrackedName.color = _originColor;
    }

    public void ResetAllColor()
    {
        // Finds every slot under the same parent, including this one.
        var colors = transform.parent.GetComponentsInChildren<AllianceWarMiniMapTrackSlot>();
        if (colors != null)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i].ResetColor();
            }
        }
    }

    public void ResetAllTrackedStatue()
    {
        var colors = transform.parent.GetComponentsInChildren<AllianceWarMiniMapTrackSlot>();
        if (colors != null)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i].SetTrackedStatus(false);
            }
        }
    }

    public void SetTrackedStatus(bool isTracked)
    {
        NGUITools.SetActive(_spriteTracked.gameObject, isTracked);
    }

    private void UpdateUI()
    {
        if (_oppAllianceData == null)
        {
            return;
        }
        // For example, world 12, acronym ABC and name Foo give "K12.(ABC)Foo".
        _labelTrackedName.text = string.Format("K{0}.({1}){2}", _oppAllianceData.worldId, _oppAllianceData.allianceAcronym, _oppAllianceData.allianceName);
        SetTrackedStatus(_isTracked);
    }
}
