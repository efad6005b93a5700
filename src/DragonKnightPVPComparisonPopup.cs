/*
 * Opens a side-by-side PVP comparison of two dragon knights. OnOpen builds one key set from both
 * knights' benefits, without three excluded short ids. Each DragonKnightPanel gets its knight and
 * score. Each comparison panel gets its knight, the opposing knight, the shared key set, and its
 * own equipment and talents. Closing runs the optional callback before the popup closes.
 */
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;


public class DragonKnightPVPComparisonPopup : Popup 
{
    public class Parameter : PopupParameter
    {
        public UserData source;
        public AllianceData sourceAlliance;
        public DragonKnightData sourceDK;
        /// <summary>
        /// -1 is kept when no score is given.
        /// </summary>
        public long sourceScore = -1;
        public List<InventoryItemData> sourceEquipments;
        public int sourceTalent1, sourceTalent2, sourceTalent3;

        public UserData target;
        public AllianceData targetAlliance;
        public DragonKnightData targetDK;
        public long targetScore = -1;
        public List<InventoryItemData> targetEquipments;
        public long targetTalent1, targetTalent2, targetTalent3;

        public System.Action callback;
    }

    public DragonKnightPVPComparisonPanel m_SourcePanel;
    public DragonKnightPVPComparisonPanel m_TargetPanel;
    public DragonKnightPanel m_SourceDKPanel;
    public DragonKnightPanel m_TargetDKPanel;

    Parameter m_Parameter;

    #region Public Methods

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        m_Parameter = orgParam as Parameter;

        if (m_Parameter != null)
        {
            // Acts as a set of benefit short keys. Each value repeats its key and is never read.
            var benfits = new Dictionary<string,string>();

			var yourBenefits = m_Parameter.sourceDK.Benefits;
			var otherBenefits = m_Parameter.targetDK.Benefits;

			// Together the two loops give the union of both knights' keys. A key that both knights
			// have is stored once.
			foreach(KeyValuePair<string, float> pair in yourBenefits)
			{
				if(BenefitFilter(pair.Key))
				{
					benfits[pair.Key] = pair.Key;
				}
			}
			foreach(KeyValuePair<string, float> pair in otherBenefits)
			{
				if(BenefitFilter(pair.Key))
				{
					benfits[pair.Key] = pair.Key;
				}
			}

			m_SourceDKPanel.SetData(m_Parameter.sourceDK, false, m_Parameter.sourceScore);
			m_TargetDKPanel.SetData(m_Parameter.targetDK, false, m_Parameter.targetScore);

			// Both panels receive the same dictionary instance, so they list the same rows in the
			// same order. Only the knight pair and the equipment and talents are swapped between
			// the two calls.
			m_SourcePanel.SetData(m_Parameter.source, 
			                      m_Parameter.sourceDK, 
			                      m_Parameter.targetDK,
			                      benfits,
			                      m_Parameter.sourceEquipments,
			                      m_Parameter.sourceTalent1,
			                      m_Parameter.sourceTalent2,
			                      m_Parameter.sourceTalent3);

			m_TargetPanel.SetData(m_Parameter.target, 
			                      m_Parameter.targetDK, 
			                      m_Parameter.sourceDK,
			                      benfits,
			                      m_Parameter.targetEquipments,
			                      m_Parameter.targetTalent1,
			                      m_Parameter.targetTalent2,
			                      m_Parameter.targetTalent3);
        }
    }

    /// <summary>
    /// Returns false for the three listed short ids, which keeps them out of the comparison. Any
    /// other id returns true.
    /// </summary>
    static bool BenefitFilter(string shortId)
    {
        switch(shortId)
        {
            case "dk87":
            case "dk86":
            case "dk85":
                return false;
            default:
                return true;
        }
    }

    public void OnClosePressed()
    {
        // The callback runs before the popup is closed.
        if (m_Parameter.callback != null)
            m_Parameter.callback();

        UIManager.inst.ClosePopup(ID);
    }
    #endregion	
}
