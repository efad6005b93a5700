/*
 * Shows a scout report about another player from a hashtable of report data. OnOpen takes the
 * table from its Parameter and assigns it to DataHT. The DataHT setter does all the drawing:
 * player, alliance and coordinate labels, then the resource, hero and troop sections. Each of
 * those sections shows either its table or a locked message, depending on whether its sub-table is
 * present. A troop section also hands the whole report to detailsPanel and enables the details
 * button. OnClose resets DataHT to null so the next open redraws.
 */
using System.Collections;
using DB;
using UI;
using UnityEngine;

public class PopupScoutReport : Dialog 
{
	/// <summary>
	/// Dialog argument whose data field is the raw report table handed to DataHT.
	/// </summary>
	public class Parameter : DialogParameter
	{
		public System.Collections.Hashtable data;
	}
	/// <summary>
	/// Secondary panel that receives the full report when troop data exists, and is opened by the
	/// details button.
	/// </summary>
	public PopupScoutDetails detailsPanel;

	public UILabel playerName;//玩家名字
	public UILabel playerPower;//战力
	public UILabel kingdomName;//玩家主城
	public UILabel allianceName;//玩家所属联盟
	public UILabel coordinateK;
	public UILabel coordinateX;
	public UILabel coordinateY;

	public UILabel oreCount;//资源矿石数量
	public UILabel silverCount;//银币
	public UILabel foodCount;//食物
	public UILabel woodCount;//木材

	public UILabel heroName;//英雄
	public UILabel heroLevel;
	public UILabel heroXP;

	public UILabel defendingTroops;//驻防部队
	public UILabel wallTraps;//城墙陷阱
	public UILabel reinforcingTroops;//增援部队
	public UILabel warRalliedTroops;//战争集结
	public UIButton detailsButton;

	/// <summary>
	/// Each section pairs a table with a locked message, and the setter turns on exactly one of the
	/// two.
	/// </summary>
	public GameObject resourceTable;//资源列表显示
	public GameObject lockedResourceMessage;//锁
	public GameObject heroTable;//英雄
	public GameObject lockedHeroMessage;
	public GameObject troopTable;//驻防
	public GameObject lockedTroopMessage;

    public GameObject allianceData;//联盟数据

	/// <summary>
	/// Last assigned report, kept so the setter can skip redrawing when given the same table again.
	/// </summary>
	protected Hashtable _dataHT;
	public Hashtable DataHT
	{
		set
		{
			// The check compares references, so assigning the same Hashtable again does nothing. A
			// null value also leaves every label as it was.
			if (_dataHT == value)
				return;
			
			_dataHT = value;

			if (_dataHT != null)
			{
				if (playerName != null)
				{
					// The "as string" cast gives null for a missing key or a non-string value, so
					// the label text becomes null rather than throwing.
					playerName.text = _dataHT["user_name"] as string;
				}

				if (playerPower != null)
				{
					playerPower.text = _dataHT["power"] as string;
				}
                // The alliance entry is itself a table, and its presence alone decides whether the
                // alliance block is visible.
                var allianceInfo = _dataHT["alliance_id"] as Hashtable;
                if (allianceInfo != null)
                {
                    if (allianceName != null)
                    {
                        allianceName.text = allianceInfo["name"] as string;
                    }
                    allianceData.SetActive(true);
                }
                else
                {
                    allianceData.SetActive(false);
                }

				long cx = 0, cy = 0;
				if (coordinateK != null)
				{
					cx = Utils.TryParseLong(_dataHT, "k");
					coordinateK.text = cx.ToString();
				}

				if (coordinateX != null)
				{
					cy = Utils.TryParseLong(_dataHT, "x");
					coordinateX.text = cy.ToString();
				}

				if (coordinateY != null)
				{
					cx = Utils.TryParseLong(_dataHT, "y");
					coordinateY.text = cx.ToString();
				}

				if (kingdomName != null)
				{
					kingdomName.text = _dataHT["city_name"] as string;
				}

				// A missing "resources" table means the scout did not reveal resources, so the
				// lock message replaces the numbers.
				Hashtable resources = _dataHT["resources"] as Hashtable;
				if (resources != null)
				{
					resourceTable.SetActive(true);
					lockedResourceMessage.SetActive(false);
					
					if (oreCount != null)
					{
						oreCount.text = resources["ore"] as string;
					}
					
					if (silverCount != null)
					{
						silverCount.text = resources["silver"] as string;
					}
					
					if (foodCount != null)
					{
						foodCount.text = resources["food"] as string;
					}
					
					if (woodCount != null)
					{
						woodCount.text = resources["wood"] as string;
					}
				}
				else
				{
					resourceTable.SetActive(false);
					lockedResourceMessage.SetActive(true);
				}
				
				Hashtable hero = _dataHT["hero"] as Hashtable;
				if (hero != null)
				{
					heroTable.SetActive(true);
					lockedHeroMessage.SetActive(false);
					
					if (heroName != null)
					{
						heroName.text = hero["name"] as string;
					}
					
					if (heroLevel != null)
					{
						heroLevel.text = hero["level"] as string;
					}
					
					if (heroXP != null)
					{
						heroXP.text = hero["xp"] as string;
					}
				}
				else
				{
					heroTable.SetActive(false);
					lockedHeroMessage.SetActive(true);
				}

				Hashtable troops = _dataHT["troops"] as Hashtable;
				if (troops != null)
				{
					troopTable.SetActive(true);
					lockedTroopMessage.SetActive(false);

					// get total amount for each category
					long total = 0;
					Hashtable defending = troops["defending_troops"] as Hashtable;
					if (defending != null)
					{
						if (defending.ContainsKey("amount"))
						{
							total = Utils.TryParseLong(defending, "amount");
						}
						else
						{
							foreach (long count in defending.Values)
							{
								total += count;
							}
						}

						defendingTroops.text = total.ToString();
					}
					else
					{
						defendingTroops.text = 0.ToString();
					}

					total = 0;
					Hashtable traps = troops["traps"] as Hashtable;
					if (traps != null)
					{
						if (traps.ContainsKey("amount"))
						{
							total = Utils.TryParseLong(traps, "amount");
						}
						else
						{
							foreach (long count in traps.Values)
							{
								total += count;
							}
						}
						wallTraps.text = total.ToString();
					}
					else
					{
						wallTraps.text = 0.ToString();
					}

					total = 0;
					Hashtable reinforcing = troops["reinforcing_troops"] as Hashtable;
					if (reinforcing != null)
					{
						if (reinforcing.ContainsKey("amount"))
						{
							total = Utils.TryParseLong(reinforcing, "amount");
						}
						else
						{
							foreach (long count in reinforcing.Values)
							{
								total += count;
							}
						}
						reinforcingTroops.text = total.ToString();
					}
					else
					{
						reinforcingTroops.text = 0.ToString();
					}

					total = 0;
					Hashtable rallied = troops["war_rallied_troops"] as Hashtable;
					if (rallied != null)
					{
						if (rallied.ContainsKey("amount"))
						{
							total = Utils.TryParseLong(rallied, "amount");
						}
						else
						{
							foreach (long count in rallied.Values)
							{
								total += count;
							}
						}
						warRalliedTroops.text = total.ToString();
					}
					else
					{
						warRalliedTroops.text = 0.ToString();
					}

					// The details panel and its button are only available when the troops table
					// exists.
					detailsPanel.ApplyData(_dataHT);
					detailsButton.isEnabled = true;
				}
				else
				{
					troopTable.SetActive(false);
					lockedTroopMessage.SetActive(true);
					detailsButton.isEnabled = false;
				}
			}
		}
	}
	public void OnDetailsPressed()
	{
		detailsPanel.Show();
	}

	public void OnInfoPressed()
	{
		Debug.LogWarning("Info pressed but screen not yet implemented");
	}

	public void OnCoordinatesPressed()
	{
		Debug.LogWarning("Coordinates pressed but screen not yet implemented");
	}

	public void OnClosePressed()
	{
		// Hides the details panel first so it does not stay visible after the dialog closes.
		detailsPanel.Hide();
		UIManager.inst.CloseDlg();
	}

	public void OnBookmarkPressed()
	{
	}

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // The cast expects a Parameter, and its data goes straight into the DataHT setter.
        Parameter param = orgParam as Parameter;
        DataHT = param.data;
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        // Clearing to null matters because the setter ignores a repeated reference. Without this,
        // reopening with the same table would show nothing new.
        DataHT = null;
    }
}
