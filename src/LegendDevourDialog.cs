/*
 * Panel that feeds other legends into the chosen legend for XP. Show stores the target, and
 * ResetUI rebuilds the candidate list (m_LegendList, one spawned LegendDevourSlot per other legend
 * with XP) and empties the fixed m_DevourSlots. Clicking a candidate moves it into the first empty
 * devour slot; clicking a devour slot sends it back and shifts later slots left. Gain is the
 * summed XP of the selected legends, and selection stops once gain reaches the XP still missing to
 * the max point value. OnDevourLegend sends the chosen ids after a confirmation popup and then
 * resets.
 */
using DB;
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class LegendDevourDialog : MonoBehaviour
{
    /////////////////////////////////////////////////////////////
    //  P U B L I C   M E M B E R S
    /////////////////////////////////////////////////////////////
    public GameObject m_LegendDevourPrefab;
    public LegendExpWindow m_ExpWindow;
    public LegendDevourSlot[] m_DevourSlots;
    public UIGrid m_Grid;
    public UIScrollView m_ScrollView;
    public UIButton m_AutoSelectButton;
    public UIButton m_DevourButton;


    /////////////////////////////////////////////////////////////
    //  P U B L I C   M E T H O D S
    /////////////////////////////////////////////////////////////
    public void Show(LegendData legendData)
    {
        gameObject.SetActive(true);
        m_LegendData = legendData;
        ResetUI();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnDevourLegend()
    {
        Hashtable ht = new Hashtable();
        ht["uid"] = PlayerData.inst.uid;
        ht["legend_id"] = m_LegendData.LegendID;
        // The list is put into the request before it is filled; ids are added in slot order and
        // empty slots are skipped.
        ArrayList legendList = new ArrayList();
        ht["devoured_legends"] = legendList;
        for (int i = 0; i < m_DevourSlots.Length; ++i)
        {
            LegendDevourSlot slot = m_DevourSlots[i];
            LegendData legendData = slot.GetLegendData();
            if (legendData != null)
            {
                legendList.Add(legendData.LegendID);
            }
        }

        DevourLegendPopup.Parameter parameter = new DevourLegendPopup.Parameter();
        // The devour request is sent only when the player confirms in the popup.
        parameter.OkayCallback = () =>
            {
                MessageHub.inst.GetPortByAction("Legend:devour").SendRequest(ht, (bool ret, object data) =>
                {
                    // After the response, both slot sets are rebuilt from the legend DB and a
                    // success toast is shown.
                    ResetUI();
                    UIManager.inst.toast.Show(string.Format(
                        Utils.XLAT("toast_devourlegend_success"),
                        Utils.XLAT("hero_altar_uppercase_hero")),
                        null, 3f, false);
                }, true);
            };

        UIManager.inst.OpenPopup("DevourLegendPopup", parameter);
    }

    public void OnAutoSelect()
    {
        // XP still missing to the max point value; for example, a max of 10000 with 7000 XP leaves
        // 3000.
        int requireExp = ConfigManager.inst.DB_LegendPoint.GetLegenMaxPoint() - (int)m_LegendData.Xp;
        // Candidates are sorted ascending by level, then power, then config priority, so the
        // weakest are picked first.
        m_LegendList.Sort(CompareSlot);
        // j stays 0 because each pick removes that entry from m_LegendList, exposing the next one.
        // Gain is checked before adding, so it can overshoot: with 3000 required, picks of 2000
        // and 1500 give 3500 before the loop stops.
        for (int i = 0, j = 0; i < m_DevourSlots.Length && j < m_LegendList.Count; i++)
        {
            long gain = GetGain();
            if (requireExp <= gain) break;
            LegendDevourSlot s = m_DevourSlots[i];
            if (s.GetLegendData() == null)
            {
                LegendData data = m_LegendList[j].GetLegendData();
                RemoveLegendFromList(data);
                s.SetData(data, OnDevourSlotClicked);
            }
        }
        UpdateExpWidgets();
    }

    /////////////////////////////////////////////////////////////
    //  P R I V A T E   M E M B E R S
    /////////////////////////////////////////////////////////////
    private List<LegendDevourSlot> m_LegendList = new List<LegendDevourSlot>();
    private LegendData m_LegendData;

    /////////////////////////////////////////////////////////////
    //  P R I V A T E   M E T H O D S
    /////////////////////////////////////////////////////////////
    private static int CompareSlot(LegendDevourSlot a, LegendDevourSlot b)
    {
        LegendData h0 = a.GetLegendData();
        LegendData h1 = b.GetLegendData();

        return CompareLegends(h0, h1);
    }

    /// <summary>
    /// Auto-select is enabled only when XP is missing and candidates exist; devour stays disabled
    /// until something is selected.
    /// </summary>
    private void ResetUI()
    {
        UpdateLegendList();
        m_ExpWindow.SetData(m_LegendData);
        for (int i = 0; i < m_DevourSlots.Length; i++)
        {
            LegendDevourSlot slot = m_DevourSlots[i];
            slot.SetData(null, OnDevourSlotClicked);
        }
        int requireExp = ConfigManager.inst.DB_LegendPoint.GetLegenMaxPoint() - (int)m_LegendData.Xp;
        m_AutoSelectButton.isEnabled = requireExp > 0 && m_LegendList.Count > 0;
        m_DevourButton.isEnabled = false;
    }

    private void UpdateExpWidgets()
    {
        long nextLevelXp;
        int levle = ConfigManager.inst.DB_LegendPoint.GetLegendLevelByXP(
            m_LegendData.Xp, out nextLevelXp);
        long gain = GetGain();
        m_ExpWindow.SetExpText(m_LegendData.Xp, nextLevelXp, gain);
        int requireExp = ConfigManager.inst.DB_LegendPoint.GetLegenMaxPoint() - (int)m_LegendData.Xp;
		// Auto-select needs gain still below the missing XP. Devour needs the legend to be below
		// max level and gain above zero.
		m_AutoSelectButton.isEnabled = requireExp > gain && m_LegendList.Count > 0;
        m_DevourButton.isEnabled = levle != ConfigManager.inst.DB_LegendPoint.GetLegendMaxLevel() && gain > 0;
    }

    /// <summary>
    /// Each selected legend contributes its whole XP total.
    /// </summary>
    private long GetGain()
    {
        long gain = 0;
        for (int i = 0; i < m_DevourSlots.Length; ++i)
        {
            var slot = m_DevourSlots[i];
            var legendData = slot.GetLegendData();
            if (legendData != null)
            {
                gain += legendData.Xp;
            }
        }
        return gain;
    }

    private void ClearLegendList()
    {
        for (int i = 0, count = m_LegendList.Count; i < count; ++i)
        {
            var slot = m_LegendList[i];
            // Unparenting before Destroy, which takes effect later in the frame, keeps the grid
            // from laying out dying slots.
            slot.transform.parent = null;
            UnityEngine.Object.Destroy(slot.gameObject);
        }
        m_LegendList.Clear();
    }

    private LegendDevourSlot CreateLegendSlot()
    {
        GameObject slotObj = UnityEngine.Object.Instantiate(m_LegendDevourPrefab);
        slotObj.SetActive(true);
        slotObj.transform.SetParent(m_Grid.transform, false);
        return slotObj.GetComponent<LegendDevourSlot>();
    }

    private void UpdateLegendList()
    {
        ClearLegendList();
        List<LegendData> legnedList = DBManager.inst.DB_Legend.GetCurrentLegend(0);
        for (int i = legnedList.Count, j = 0; j < i; j++)
        {
            LegendData tmpHero = legnedList[j];
            // Skips the target itself (by reference) and any legend with zero XP.
            if (m_LegendData != tmpHero && tmpHero.Xp > 0)
            {
                LegendDevourSlot slot = CreateLegendSlot();
                slot.SetData(tmpHero, OnSelectSlotClicked);
                m_LegendList.Add(slot);
            }
        }
        // The grid uses the same ordering as auto-select, so displayed order matches pick order.
        m_Grid.sorting = UIGrid.Sorting.Custom;
        m_Grid.onCustomSort = Compare;
        m_Grid.Reposition();
        m_ScrollView.ResetPosition();
    }

    private static int CompareLegends(LegendData h0, LegendData h1)
    {
        // Level and then power are compared by subtraction cast to int; priority decides ties.
        long val = h0.Level - h1.Level;
        if (val != 0)
        {
            return (int)val;
        }

        val = h0.Power - h1.Power;
        if (val != 0)
        {
            return (int)val;
        }

        LegendInfo o0 = ConfigManager.inst.DB_Legend.GetLegendInfo(h0.LegendID);
        LegendInfo o1 = ConfigManager.inst.DB_Legend.GetLegendInfo(h1.LegendID);
        return o0.priority - o1.priority;
    }

    private static int Compare(Transform x, Transform y)
    {
        LegendDevourSlot s0 = x.GetComponent<LegendDevourSlot>();
        LegendDevourSlot s1 = y.GetComponent<LegendDevourSlot>();

        LegendData h0 = s0.GetLegendData();
        LegendData h1 = s1.GetLegendData();

        return CompareLegends(h0, h1);
    }

    /// <summary>
    /// Removes the clicked legend from the devour row and shifts later entries left, e.g. [A,B,C]
    /// becomes [B,C,empty]. A new candidate slot for A is spawned and the grid re-sorts it.
    /// </summary>
    private void OnDevourSlotClicked(LegendData legendData)
    {
        if (legendData == null) return;
        for (int i = 0; i < m_DevourSlots.Length; ++i)
        {
            LegendDevourSlot slot = m_DevourSlots[i];
            if (legendData == slot.GetLegendData())
            {
                int j = 0, len = m_DevourSlots.Length - 1;
                for (j = i; j < len; ++j)
                {
                    LegendDevourSlot tmp = m_DevourSlots[j + 1];
                    m_DevourSlots[j].SetData(tmp.GetLegendData(), OnDevourSlotClicked);
                }
                m_DevourSlots[len].SetData(null, OnDevourSlotClicked);
                LegendDevourSlot tmpSlot = CreateLegendSlot();
                tmpSlot.SetData(legendData, OnSelectSlotClicked);
                m_LegendList.Add(tmpSlot);
                m_Grid.Reposition();
                break;
            }
        }
        UpdateExpWidgets();
    }

    /// <summary>
    /// Does nothing once gain reaches the missing XP. Otherwise the legend fills the first empty
    /// devour slot; with no empty slot it stays a candidate.
    /// </summary>
    private void OnSelectSlotClicked(LegendData legendData)
    {
        long gain = GetGain();
        int requireExp = ConfigManager.inst.DB_LegendPoint.GetLegenMaxPoint() - (int)m_LegendData.Xp;
        if (requireExp <= gain) return;

        for (int i = 0; i < m_DevourSlots.Length; ++i)
        {
            LegendDevourSlot s = m_DevourSlots[i];
            if (s.GetLegendData() == null)
            {
                s.SetData(legendData, OnDevourSlotClicked);
                RemoveLegendFromList(legendData);
                break;
            }
        }
        UpdateExpWidgets();

    }

    /// <summary>
    /// Matches by reference and stops after the first match, since Remove changes the list being
    /// walked.
    /// </summary>
    private void RemoveLegendFromList(LegendData legendData)
    {
        for (int i = m_LegendList.Count, j = 0; j < i; ++j)
        {
            LegendDevourSlot historyLegend = m_LegendList[j];
            if (historyLegend.GetLegendData() == legendData)
            {
                historyLegend.transform.parent = null;
                UnityEngine.Object.Destroy(historyLegend.gameObject);
                m_LegendList.Remove(historyLegend);
                m_Grid.Reposition();
                break;
            }
        }
    }
}
