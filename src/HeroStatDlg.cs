/*
 * Builds the hero stats view as three tables of bonus slots (hero, city and troops), one slot per
 * percent property that the config defines, each showing the current hero's effective bonus.
 * Refresh clears the old slots, adds new ones, hides any group that got none and asks each table
 * to lay out again, then the outer table once more a frame later. The _refreshed flag makes
 * OnEnable and Refresh do nothing until a caller sets Refreshed to false. While rebuilding, the
 * enclosing UIPanel stays at zero alpha until the frame ends.
 */
#region

using System.Collections;
using UnityEngine;

#endregion

public class HeroStatDlg : MonoBehaviour
{
    [SerializeField] private Panel panel;
    private UIPanel _uipanel;

    /// <summary>
    /// True once the slots match the current hero. Only the Refreshed setter clears it.
    /// </summary>
    private bool _refreshed;

    public bool Refreshed
    {
        // Setting false forces a rebuild now, and setting true only marks the view as current. If
        // the object is inactive, the rebuild is skipped but the flag stays false, so the next
        // OnEnable does it.
        set
        {
            _refreshed = value;
            if (!_refreshed)
                Refresh();
        }
    }

    public void Refresh()
    {
        // If there is no current hero, the view is already built or the object is inactive,
        // nothing changes and the flag keeps its value.
        if (PlayerData.inst.CurrentHero != null && !_refreshed && gameObject.activeSelf)
        {
            // Found once and cached: the UIPanel two levels above the city container's parent. If
            // none is found, the fade step below is skipped.
            if (!_uipanel)
                _uipanel = panel.propertiesCityContainer.transform.parent.parent.GetComponent<UIPanel>();

            // Destroy takes effect only at the end of the frame, so the old slots remain children
            // of the tables until then.
            foreach (var slot in panel.propertiesOverallTable.GetComponentsInChildren<ItemSkillBenefitSlot>())
                Destroy(slot.gameObject);

            foreach (var slot in panel.propertiesCityTable.GetComponentsInChildren<ItemSkillBenefitSlot>())
                Destroy(slot.gameObject);

            foreach (var slot in panel.propertiesTroopsTable.GetComponentsInChildren<ItemSkillBenefitSlot>())
                Destroy(slot.gameObject);

            var propertiesOverallcnt = 0;
            var propertiesCitycnt = 0;
            var propertiesTroopscnt = 0;

            // A slot is added only when the config defines that property with the percent suffix.
            // The order of these calls is the order of the slots in each table.
            if (AddPercentPropertyToPanel(Property.HERO_HEALTH, panel.propertiesOverallTable)) propertiesOverallcnt++;
            if (AddPercentPropertyToPanel(Property.HERO_ATTACK, panel.propertiesOverallTable)) propertiesOverallcnt++;
            if (AddPercentPropertyToPanel(Property.HERO_DEFENSE, panel.propertiesOverallTable)) propertiesOverallcnt++;

            if (AddPercentPropertyToPanel(Property.FOOD_GENERATION, panel.propertiesCityTable)) propertiesCitycnt++;
            if (AddPercentPropertyToPanel(Property.WOOD_GENERATION, panel.propertiesCityTable)) propertiesCitycnt++;
            if (AddPercentPropertyToPanel(Property.ORE_GENERATION, panel.propertiesCityTable)) propertiesCitycnt++;
            if (AddPercentPropertyToPanel(Property.SILVER_GENERATION, panel.propertiesCityTable)) propertiesCitycnt++;
            if (AddPercentPropertyToPanel(Property.CONSTRUCTION_TIME, panel.propertiesCityTable)) propertiesCitycnt++;
            if (AddPercentPropertyToPanel(Property.RESEARCH_TIME, panel.propertiesCityTable)) propertiesCitycnt++;

            if (AddPercentPropertyToPanel(Property.INFANTRY_HEALTH, panel.propertiesTroopsTable))
                propertiesTroopscnt++;
            if (AddPercentPropertyToPanel(Property.INFANTRY_ATTACK, panel.propertiesTroopsTable))
                propertiesTroopscnt++;
            if (AddPercentPropertyToPanel(Property.INFANTRY_DEFENSE, panel.propertiesTroopsTable))
                propertiesTroopscnt++;
            if (AddPercentPropertyToPanel(Property.INFANTRY_UPKEEP, panel.propertiesTroopsTable))
                propertiesTroopscnt++;

            if (AddPercentPropertyToPanel(Property.CAVALRY_HEALTH, panel.propertiesTroopsTable)) propertiesTroopscnt++;
            if (AddPercentPropertyToPanel(Property.CAVALRY_ATTACK, panel.propertiesTroopsTable)) propertiesTroopscnt++;
            if (AddPercentPropertyToPanel(Property.CAVALRY_DEFENSE, panel.propertiesTroopsTable))
                propertiesTroopscnt++;
            if (AddPercentPropertyToPanel(Property.CAVALRY_UPKEEP, panel.propertiesTroopsTable)) propertiesTroopscnt++;

            if (AddPercentPropertyToPanel(Property.RANGED_HEALTH, panel.propertiesTroopsTable)) propertiesTroopscnt++;
            if (AddPercentPropertyToPanel(Property.RANGED_ATTACK, panel.propertiesTroopsTable)) propertiesTroopscnt++;
            if (AddPercentPropertyToPanel(Property.RANGED_DEFENSE, panel.propertiesTroopsTable)) propertiesTroopscnt++;
            if (AddPercentPropertyToPanel(Property.RANGED_UPKEEP, panel.propertiesTroopsTable)) propertiesTroopscnt++;

            if (AddPercentPropertyToPanel(Property.ARTYCLOSE_HEALTH, panel.propertiesTroopsTable))
                propertiesTroopscnt++;
            if (AddPercentPropertyToPanel(Property.ARTYCLOSE_ATTACK, panel.propertiesTroopsTable))
                propertiesTroopscnt++;
            if (AddPercentPropertyToPanel(Property.ARTYCLOSE_DEFENSE, panel.propertiesTroopsTable))
                propertiesTroopscnt++;
            if (AddPercentPropertyToPanel(Property.ARTYCLOSE_UPKEEP, panel.propertiesTroopsTable))
                propertiesTroopscnt++;

            if (AddPercentPropertyToPanel(Property.ARTYFAR_HEALTH, panel.propertiesTroopsTable)) propertiesTroopscnt++;
            if (AddPercentPropertyToPanel(Property.ARTYFAR_ATTACK, panel.propertiesTroopsTable)) propertiesTroopscnt++;
            if (AddPercentPropertyToPanel(Property.ARTYFAR_DEFENSE, panel.propertiesTroopsTable)) propertiesTroopscnt++;
            if (AddPercentPropertyToPanel(Property.ARTYFAR_UPKEEP, panel.propertiesTroopsTable)) propertiesTroopscnt++;

            // A group whose properties are all missing from the config is hidden, for example a
            // city table where none of the six generation or time bonuses is defined.
            panel.propertiesOverallContainer.SetActive(propertiesOverallcnt > 0);
            panel.propertiesCityContainer.SetActive(propertiesCitycnt > 0);
            panel.propertiesTroopsContainer.SetActive(propertiesTroopscnt > 0);

            panel.propertiesTroopsTable.repositionNow = panel.propertiesCityTable.repositionNow =
            panel.propertiesOverallTable.repositionNow = true;

            if (_uipanel)
            {
                // Alpha is zero now and is set back to 1 by UpdateVisibilty once this frame has
                // ended, so the panel is not drawn while the tables are rebuilt.
                _uipanel.alpha = 0;
                StartCoroutine(UpdateVisibilty());
            }

            _refreshed = true;

            // The outer table holding the three groups is laid out again after a zero-second wait,
            // which still defers it to a later frame, after the group containers were toggled
            // above.
            StartCoroutine(_DelayReposition(panel.propertiesTable));
        }
    }

    /// <summary>
    /// Works like the percent version, but looks up the value suffix and prints the bonus with
    /// plain formatting, for example 120 as "120".
    /// </summary>
    private bool AddValuePropertyToPanel(string propertyPrefix, UITable table)
    {
        if (ConfigManager.inst.DB_Properties.Contains(propertyPrefix + Property.VALUE))
        {
            var o = NGUITools.AddChild(table.gameObject, panel.benefitSlotOrg.gameObject);
            var skillInfo = o.GetComponent<ItemSkillBenefitSlot>();
            skillInfo.SetScrollView(panel.scrollView);
            skillInfo.Setup(ConfigManager.inst.DB_Properties[propertyPrefix + Property.VALUE].InternalID,
                string.Format("{0}",
                    Property.EffectiveBonus(propertyPrefix + Property.VALUE, PlayerData.inst.CurrentHero.ID)));

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false and adds nothing if the config lacks prefix plus percent suffix. Otherwise it
    /// copies the slot template under the table, links it to the scroll view and shows the bonus in
    /// percent format, for example 0.15 as 15.00 with a culture-placed percent sign.
    /// </summary>
    private bool AddPercentPropertyToPanel(string propertyPrefix, UITable table)
    {
        if (ConfigManager.inst.DB_Properties.Contains(propertyPrefix + Property.PERCENT))
        {
            var o = NGUITools.AddChild(table.gameObject, panel.benefitSlotOrg.gameObject);
            var skillInfo = o.GetComponent<ItemSkillBenefitSlot>();
            skillInfo.SetScrollView(panel.scrollView);
            skillInfo.Setup(ConfigManager.inst.DB_Properties[propertyPrefix + Property.PERCENT].InternalID,
                string.Format("{0:P}",
                    Property.EffectiveBonus(propertyPrefix + Property.PERCENT, PlayerData.inst.CurrentHero.ID)));
            return true;
        }

        return false;
    }

    private IEnumerator _DelayReposition(UITable table)
    {
        yield return new WaitForSeconds(0f);

        table.repositionNow = true;
    }

    private IEnumerator UpdateVisibilty()
    {
        yield return new WaitForEndOfFrame();
        _uipanel.alpha = 1;
    }

    /// <summary>
    /// After the first successful build, re-enabling keeps the old slots until Refreshed is set to
    /// false.
    /// </summary>
    private void OnEnable()
    {
        Refresh();
    }

    /// <summary>
    /// Inspector references. Each group has a container, toggled by its slot count, and a table
    /// that holds its slots. benefitSlotOrg is the template copied for every slot.
    /// </summary>
    [System.Serializable]
    protected class Panel
    {
        public GameObject properitesConatiner;
        public UITable propertiesTable;
        public GameObject propertiesOverallContainer;
        public UITable propertiesOverallTable;
        public GameObject propertiesCityContainer;
        public UITable propertiesCityTable;
        public GameObject propertiesTroopsContainer;
        public UITable propertiesTroopsTable;
        public ItemSkillBenefitSlot benefitSlotOrg;
        public UIScrollView scrollView;
    }
}
