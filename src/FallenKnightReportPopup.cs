/*
 * Shows a fallen-knight battle report opened from mail. OnShow turns the parameter hashtable into
 * JSON and deserialises it into the report model, then Init fills the defender header and the
 * knight's summary. For each defender troop detail, Init clones a template row, stacks the clones
 * downward and records them in a list. Reset, run on hide, destroys those clones and shows the
 * template again, so every show starts from a single template row.
 */
using UnityEngine;
using DB;
using System;
using I2.Loc;
using Pathfinding.Serialization.JsonFx;
using System.Collections.Generic;
public class FallenKnightReportPopup : BaseReportPopup
{
	private FallenKnightReportContent wrc = null;

	public UIScrollView sv;
	public Icon defenderInfo;
	public Icon knightInfo;
	public Icon defenderDetail;
	public float gapX = 100f;

#pragma warning disable 0109
	new public UILabel content;
#pragma warning restore 0109
	/// <summary>
	/// Clones of the defender row made in Init; Reset empties this list.
	/// </summary>
	private List<GameObject> pool = new List<GameObject>();

	void Init()
	{
		BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/mail_report_winner", null, true, false, string.Empty);
		time.text = Utils.FormatTimeForMail(mailtime);
		content.text = maildata.GetBodyString();

        string left_icon = "Texture/Hero/Portrait_Icon/player_portrait_icon_" + wrc.defender.portrait;
        string left_lord_title_id = wrc.defender.icon;
        // A null acronym makes the prefix null, and concatenating null adds nothing, so the name
        // shows without brackets.
        string left_alliance = wrc.defender.acronym != null ? "(" + wrc.defender.acronym + ")" : null;
        string left_name = left_alliance + wrc.defender.name;
        string left_xy_cord = " X: " + wrc.defender.x
			+ " Y: " + wrc.defender.y;
		defenderInfo.SetData(left_icon, left_lord_title_id, wrc.defender.lord_title, left_name, left_xy_cord);

		// The knight summary is filled only when the attacker uid is found in the local user
		// table.
		DB.UserData attacker = DB.DBManager.inst.DB_User.Get(wrc.attacker.uid);
		if (attacker != null)
		{
			string icon = attacker.PortraitIconPath;
			string icon_id = attacker.Icon;
			string name = ScriptLocalization.Get(attacker.userName, true);
			string xyCoord
				= " X: " + wrc.attacker.x
				+ " Y: " + wrc.attacker.y;

			// Start 200 and end 150 give 50 killed and a rate of 50 / 200 * 100 = 25.0%. The float
			// cast avoids integer division.
			long killNum = wrc.attacker.start_total_troops - wrc.attacker.end_total_troops;
			long totalnum = wrc.attacker.start_total_troops;
			float rate = (killNum / ((float)totalnum))*100f;

			string killRate = rate.ToString("f1") + "%";
			knightInfo.SetData(icon, icon_id, attacker.LordTitle, name, xyCoord, totalnum.ToString(), killNum.ToString(), killRate);
		}

		float offsetY = defenderDetail.transform.localPosition.y;
		// Row pitch is the template's widget height plus 2 units of spacing.
		float itemHeight = NGUIMath.CalculateRelativeWidgetBounds(defenderDetail.transform).size.y + 2;

		// The comparer returns -1 whenever the first row belongs to the local player and 1
		// otherwise, which moves the player's own row toward the top.
		wrc.defender_troop_detail.Sort(delegate (TroopDetail d1, TroopDetail d2)
		{
			if (d1.uid == PlayerData.inst.uid.ToString())
			{
				return -1;
			}
			return 1;
		});

		foreach (var item in wrc.defender_troop_detail)
		{
			string icon = "Texture/Hero/Portrait_Icon/player_portrait_icon_" + item.portrait;
			string lord_title_id = item.icon;
			string alliance = item.acronym != null ? "(" + item.acronym + ")" : null;
			string name = alliance + item.name;
			long lose = item.CalculateTroopLost();
			long total = item.CalculateTroop();
			string rate = string.Empty;
			// TryGetValue leaves rate null when the uid has no entry, so the label shows just "%".
			wrc.kill_rate.TryGetValue(item.uid, out rate);
			long knightnum = 0;
			wrc.npc_score.TryGetValue(item.uid, out knightnum);

			// The clones are added to pool, so Reset destroys them.
			GameObject pic = Utils.DuplicateGOB(defenderDetail.gameObject, defenderDetail.transform.parent);
			pool.Add(pic);
			Icon icon2 = pic.GetComponent<Icon>();
			icon2.SetData(icon, lord_title_id, item.lord_title, name, knightnum.ToString(), item.CalculatePowerLost().ToString(), lose.ToString(), item.CalculateTroopWounded().ToString(), rate+"%");
			Vector3 loc = pic.transform.localPosition;
			loc.y = offsetY;
			pic.transform.localPosition = loc;
			// A template at y = 0 with a pitch of 100 puts the rows at 0, -100, -200 and so on.
			offsetY -= itemHeight;
		}

		ArrangeLayout();
		// The template is hidden only after cloning, so the clones copy an active object.
		HideTemplate(true);
	}

	private void ArrangeLayout()
	{
		sv.UpdatePosition();
	}

	void Reset()
	{
		sv.ResetPosition();

		// When the scroll view has a Rigidbody, it is made kinematic with gravity off so that
		// physics does not move it.
		Rigidbody rigibody = sv.transform.transform.GetComponent<Rigidbody>();
		if (null != rigibody)
		{
			rigibody.isKinematic = true;
			rigibody.useGravity = false;
		}
		HideTemplate(false);

		foreach (GameObject item in pool)
		{
			// Each clone is detached from its parent before it is handed to the prefab manager for
			// destruction.
			item.transform.parent = null;
			PrefabManagerEx.Instance.Destroy(item);
		}
		pool.Clear();
	}

	void HideTemplate(bool hide)
	{
		defenderDetail.gameObject.SetActive(!hide);
	}

	public void GotoMycity()
	{
		int target_k = 0;
		int target_x = 0;
		int target_y = 0;
		// The coordinates are strings in the report; UpdateData writes them into ints that start
		// at 0.
		DatabaseTools.UpdateData(wrc.defender.k, ref target_k);
		DatabaseTools.UpdateData(wrc.defender.x, ref target_x);
		DatabaseTools.UpdateData(wrc.defender.y, ref target_y);
        GoToTargetPlace(target_k, target_x, target_y);
    }

	public void GotoEnemycity()
	{
        int target_k = 0;
        int target_x = 0;
        int target_y = 0;
        DatabaseTools.UpdateData(wrc.attacker.k, ref target_k);
        DatabaseTools.UpdateData(wrc.attacker.x, ref target_x);
        DatabaseTools.UpdateData(wrc.attacker.y, ref target_y);
        GoToTargetPlace(target_k, target_x, target_y);
    }

	public override void OnShow(UI.UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		// Converting the parameter hashtable to JSON and back builds the typed report. wrc must be
		// set before Init reads it.
		string json = Utils.Object2Json(param.hashtable);
		FallenKnightReport fallenKnightReport = JsonReader.Deserialize<FallenKnightReport>(json);
		wrc = fallenKnightReport.data;
		Init();
	}

	public override void OnHide(UI.UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		Reset();
	}
}
