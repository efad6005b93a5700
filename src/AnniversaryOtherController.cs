/*
 * Base for the anniversary sub-pages. Subclasses supply UpdateUI and the button action, while this
 * class wires the action button and fills the shared title and rewards labels.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class AnniversaryOtherController:MonoBehaviour
{
	//all controllers will read these values from UI
	//for change easily
	public UILabel eventTitle;
	public UILabel eventDescription;
    public UILabel awardsTitle;

    public UILabel buttonLabel;
	public UIButton actionButton;

	public abstract void OnBtnClicked();
	public abstract void UpdateUI();

	/// <summary>
	/// Adding on enable and removing on disable keeps one click handler attached while the page is
	/// active.
	/// </summary>
	public void OnEnable() {
		EventDelegate.Add(actionButton.onClick, OnBtnClicked);
	}

	public void OnDisable() {
		EventDelegate.Remove(actionButton.onClick, OnBtnClicked);
	}

	public virtual void UpdatePageContent() {
		eventTitle.text = Utils.XLAT ("help_event_intro_title");
		awardsTitle.text = Utils.XLAT ("id_rewards");
	}

}
