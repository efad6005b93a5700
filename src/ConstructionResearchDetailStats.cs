/*
 * Fills the research detail panel. SetDetails destroys the rows of the previous research, stores
 * the id, level and close callback, and fills the labels. The caller then adds requirement and
 * reward rows; each is cloned beside its template and tracked in one list, so Clear can destroy
 * them all together. SetQueueFull only sets a flag that callers read back through IsQueueFull and
 * changes no rows.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// The requirement and reward panel of the research screen: the research's picture, progress,
/// normal and boosted time and instant price, one row per requirement (queue, buildings, techs,
/// resources) and per reward, and the start and instant buttons.
/// </summary>
public class ConstructionResearchDetailStats : MonoBehaviour
{
    public enum Requirement
    {
        FOOD,
        WOOD,
        SILVER,
        ORE,
        QUEUE,
        BUILDING,
        TECH,
        ITEM,
        LIMIT,
    }

    public enum Rewards
    {
        DEFAULT,
        POWER,
        HERO_XP,
    }

    public UITexture mIcon;
    public UILabel mTitle;
    public UILabel mProgress;
    public UILabel mNormalTime;
    public UILabel mBoostTime;
    public UILabel mInstantValue;

    /// <summary>
    /// Templates of a requirement row and of a reward row; clones go under their parents.
    /// </summary>
    public GameObject mRequirementTemplate;
    public GameObject mRewardTemplate;

    public UIButton mBuildBtn;
    public UIButton mInstBuidBtn;
    public UIButton mCloseBtn;

    /// <summary>
    /// Holds every cloned row, requirements and rewards alike; its count also numbers the names of
    /// new rows.
    /// </summary>
    private readonly List<GameObject> _rows = new List<GameObject>();
    private Action _onClose;
    private bool _queueFull;
    private string _researchId = string.Empty;
    private int _level;

    public bool IsQueueFull
    {
        get { return _queueFull; }
    }

    public string ResearchID
    {
        get { return _researchId; }
    }

    public int Level
    {
        get { return _level; }
    }

    /// <summary>
    /// Shows the research and clears the rows of the one before; onClose runs when the panel's close
    /// button is pressed.
    /// </summary>
    public void SetDetails(string image, string progress, double normalSeconds, double boostSeconds, int instantAmount, string name, int level, string researchId, Action onClose)
    {
        // Clearing first keeps the rows of the previous research from piling up when the panel is
        // reused.
        Clear();
        _onClose = onClose;
        _queueFull = false;
        // A null id becomes empty, so ResearchID never returns null.
        _researchId = researchId ?? string.Empty;
        _level = level;
        if (mIcon != null && !string.IsNullOrEmpty(image))
        {
            BuilderFactory.Instance.HandyBuild(mIcon, "Texture/ResearchIcons/" + image, null, true, false, string.Empty);
        }
        SetText(mTitle, ScriptLocalization.Get(name, true));
        SetText(mProgress, progress);
        // Seconds are cut to whole seconds before formatting, so 90.9 is formatted as 90.
        SetText(mNormalTime, Utils.FormatTime((int)normalSeconds, false, false, true));
        SetText(mBoostTime, Utils.FormatTime((int)boostSeconds, false, false, true));
        SetText(mInstantValue, Utils.FormatThousands(instantAmount.ToString()));
        if (mCloseBtn != null)
        {
            // Removing the old handlers first keeps repeated SetDetails calls from stacking close
            // handlers, so onClose runs once per press.
            mCloseBtn.onClick.Clear();
            EventDelegate.Add(mCloseBtn.onClick, OnClosePressed);
        }
    }

    public void SetQueueFull()
    {
        _queueFull = true;
    }

    /// <summary>
    /// A requirement row: "owned/needed" (a level for buildings and techs), marked met or not;
    /// originNeed is the need before benefits.
    /// </summary>
    public GameObject AddRequirement(Requirement requirement, string icon, string name, double amount, double need, double originNeed = 0)
    {
        GameObject row = AddRow(mRequirementTemplate, "Requirement" + _rows.Count);
        ConstructionRequirementBtn btn = row.GetComponent<ConstructionRequirementBtn>();
        if (btn == null)
        {
            btn = row.AddComponent<ConstructionRequirementBtn>();
        }
        string value;
        switch (requirement)
        {
            case Requirement.BUILDING:
            case Requirement.TECH:
                // Building and tech rows show only the needed level, not the owned one.
                value = "LV." + need;
                break;
            case Requirement.QUEUE:
                // The queue row shows used/total, and its name is always replaced by the
                // queue-full label, whatever name was passed in.
                value = (long)amount + "/" + (long)need;
                name = ScriptLocalization.Get("id_uppercase_queue_full", true);
                break;
            default:
                // Amounts are cut to whole numbers before formatting, so 1500.7 becomes 1500.
                value = Utils.ConvertNumberToNormalString((long)amount) + "/" + Utils.ConvertNumberToNormalString((long)need);
                break;
        }
        // A queue counts as met only while it is below capacity, so 3 of 3 is not met; every other
        // requirement is met once the owned amount reaches the need, so 3 of 3 is met.
        bool met = requirement == Requirement.QUEUE ? amount < need : amount >= need;
        btn.SetDetails(icon, value, name, met, false);
        btn.SetRequirement(amount, need);
        return row;
    }

    /// <summary>
    /// A reward row; for DEFAULT, name is the property's internal id.
    /// </summary>
    public GameObject AddRewards(Rewards reward, string icon, string name, string value)
    {
        GameObject row = AddRow(mRewardTemplate, "Reward" + _rows.Count);
        ConstructionRewardBtn btn = row.GetComponent<ConstructionRewardBtn>();
        if (btn == null)
        {
            btn = row.AddComponent<ConstructionRewardBtn>();
        }
        string title = name;
        switch (reward)
        {
            case Rewards.POWER:
                title = ScriptLocalization.Get("id_power", true);
                value = "+" + value;
                break;
            case Rewards.HERO_XP:
                title = ScriptLocalization.Get("id_hero_xp", true);
                value = "+" + value;
                break;
            default:
                long id = 0;
                // The property name is turned into a numeric id; if the id stays 0, no definition
                // is looked up and the name and icon passed in are kept.
                DB.DatabaseTools.UpdateData(name, ref id);
                PropertyDefinition def = id != 0 ? ConfigManager.inst.DB_Properties[id] : null;
                if (def != null)
                {
                    title = def.Name;
                    // An icon passed by the caller takes priority over the property's image.
                    if (string.IsNullOrEmpty(icon))
                    {
                        icon = def.ImagePath;
                    }
                }
                break;
        }
        btn.SetDetails(icon, value, title);
        return row;
    }

    private GameObject AddRow(GameObject template, string rowName)
    {
        GameObject row;
        if (template != null)
        {
            // Clones go under the template's parent so they sit beside it; if the template has no
            // parent, they go under this panel.
            row = NGUITools.AddChild(template.transform.parent != null ? template.transform.parent.gameObject : gameObject, template);
        }
        else
        {
            // Without a template, an empty object is still made, so callers always get a row to
            // configure.
            row = new GameObject();
            row.transform.parent = transform;
        }
        row.name = rowName;
        // Clones are activated even when the template is hidden.
        row.SetActive(true);
        _rows.Add(row);
        return row;
    }

    public void Clear()
    {
        for (int i = 0; i < _rows.Count; i++)
        {
            if (_rows[i] != null)
            {
                // Detaching the row before Destroy takes it out of the hierarchy at once, because
                // Destroy only removes it at the end of the frame, so layouts rebuilt in this
                // frame no longer see it.
                _rows[i].transform.parent = null;
                Destroy(_rows[i]);
            }
        }
        _rows.Clear();
    }

    private static void SetText(UILabel label, string text)
    {
        if (label != null)
        {
            // Null text is shown as empty.
            label.text = text ?? string.Empty;
        }
    }

    public void OnClosePressed()
    {
        if (_onClose != null)
        {
            _onClose();
        }
    }
}
