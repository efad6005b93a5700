/*
 * Shows a troop-count popup: a label in the form current/max and a slider filled by current
 * divided by max. The Parameter overload works out max from the leader or reinforcer capacities
 * and keeps the leader flag, leader uid and parameter. The two-number overload shows the given
 * values as they are. Confirm only hides the object, while cancel asks the UI manager to close the
 * dialog.
 */
using UnityEngine;

public class AddTroopPopup : MonoBehaviour {

    private bool isLeader = false;
    private long leaderUid = 0;

    [System.Serializable]
	protected class Panel
    { 
		public UILabel labelTroopCount;
        public UISlider sliderTroopCount;
	}



	[SerializeField]
    private Panel panel;
    
	private Parameter parameter = null;
	public class Parameter
	{
		/// <summary>
		/// 对于领导者而言，部队自身可rally的容量
		/// 对于增援者而言，可增援的容量
		/// </summary>
		public long myTroopCapacity;
		/// <summary>
		/// 对于领导者而言，已经拥有的部队容量
		/// 对于增援者而言，已经拥有的部队容量
		/// </summary>
		public long myCurrentTroopCount;
		/// <summary>
		/// 对于集结长时间的最大人数
		/// </summary>
		public long ownerRallyCapacity;
		/// <summary>
		/// 集结已有的人数
		/// </summary>
		public long targetOwnedTroopCount;
		/// <summary>
		/// 队长的UID
		/// </summary>
		public long leaderUID;
		public bool isLeader;
	}

	public void ShowPopup(Parameter param)
	{
		// A null parameter is ignored, so the popup keeps whatever state it had.
		if (param != null)
		{
			this.gameObject.SetActive(true);
			isLeader = param.isLeader;
			leaderUid = param.leaderUID;
			parameter = param;
			long currentCount = param.myCurrentTroopCount;
			long maxCount = param.myTroopCapacity;
			long ownedCount = param.targetOwnedTroopCount;
			long ownerRallyCapacity = param.ownerRallyCapacity;
			UpdateUI(currentCount, maxCount, ownedCount, ownerRallyCapacity);
		}
	}

    /// <summary>
    /// Leaves the leader flag, leader uid and parameter from any earlier call unchanged.
    /// </summary>
    public void ShowPopup(long currentCount, long maxCount)
    {
        this.gameObject.SetActive(true);
        UpdateUI(currentCount, maxCount);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }


    private void UpdateUI(long myTroopCount, long myMaxTroopCount, long targetOwnedTotalTroopCount, long targetMaxTroopCount)
    { 
		//我当前的部队数量
		long currentMyTroop = myTroopCount;
		//最大允许的部队数量
        long maxCount = 0;
        if (isLeader)
        {
            maxCount = myMaxTroopCount;
        }
        else
        {
			// A reinforcer is capped by its own capacity and by the free rally space plus the
			// troops it already has there. Example: capacity 5000, rally max 20000, rally owned
			// 18000 and own 1000 give min(5000, 3000) = 3000, shown as 1000/3000.
			maxCount = System.Math.Min(myMaxTroopCount, targetMaxTroopCount - targetOwnedTotalTroopCount + myTroopCount);
        }

		// When owned exceeds the rally max the result goes negative and is clamped to zero here.
		// The slider divisor is raised to at least 1, so it never divides by zero.
		maxCount = System.Math.Max(maxCount, 0);
        panel.labelTroopCount.text = string.Format("{0}/{1}", currentMyTroop, maxCount);
        panel.sliderTroopCount.value = currentMyTroop * 1f / System.Math.Max(maxCount, 1);
    }
    private void UpdateUI(long currentTroopCount, long maxAddTroopCount)
    {
        panel.labelTroopCount.text = string.Format("{0}/{1}", currentTroopCount, maxAddTroopCount);
        panel.sliderTroopCount.value = currentTroopCount * 1f / System.Math.Max(maxAddTroopCount, 1);
    }


    public void OnConfirmButtonClick()
    { 
        this.Hide();
	}

	public void OnCancelButtonClick()
	{
        UI.UIManager.inst.CloseDlg(null);
	}
}
