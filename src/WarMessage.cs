/*
 * Wraps one mail entry's server tables for the mail UI. Property getters read fields from the
 * inherited body table, such as map coordinates, sender details, the battle outcome and each
 * side's power change. Display picks one private Open helper from the mail type, falls back to the
 * generic other-report popup for any type not listed, and then calls the base Display. The helpers
 * hand their popup one of three shapes: data["data"] wrapped under a new "data" key, data["data"]
 * itself, or the body table. Player-relative getters compare uids with PlayerData.inst.uid.
 */
using System.Collections;
using System.Collections.Generic;
using UI;

/// <summary>
/// Mail entry whose fields live in the inherited body and data tables; its members only read those
/// tables, except the content setter, which writes body["text"].
/// </summary>
public class WarMessage : AbstractMailEntry
{
    public WarMessage()
    {
    }

    /// <summary>
    /// Builds the map coordinate label from kingdom, x and y, first from the body's top level, then
    /// from a nested "default" table; returns an empty string when body is null or neither place
    /// holds a "k" key.
    /// </summary>
    public string Cordinate()
    {
        if (this.body != null && base.body.ContainsKey("k"))
        {
            string kingdom = this.body["k"].ToString();
            // Only "k" was checked, so x and y must also be present: a missing key makes the
            // Hashtable indexer return null, and ToString then throws.
            string x = this.body["x"].ToString();
            string y = this.body["y"].ToString();
            return MapUtils.GetCoordinateString(kingdom, x, y);
        }
        // When present, "default" must be a Hashtable, since ContainsKey is called on the result
        // of the as-cast.
        if (this.body != null && base.body.ContainsKey("default") && (base.body["default"] as Hashtable).ContainsKey("k"))
        {
            // The nested branch is reached only when the top level has no "k", so a top-level
            // kingdom always wins over the default one.
            Hashtable defaultTable = this.body["default"] as Hashtable;
            string kingdom = defaultTable["k"].ToString();
            string x = defaultTable["x"].ToString();
            string y = defaultTable["y"].ToString();
            return MapUtils.GetCoordinateString(kingdom, x, y);
        }
        return string.Empty;
    }

    /// <summary>
    /// Kingdom number from body["k"]; the key must exist, and text that does not parse as an int
    /// gives 0 because TryParse sets its out value to 0 on failure.
    /// </summary>
    public int k
    {
        get
        {
            int result = 0;
            int.TryParse(base.body["k"].ToString(), out result);
            return result;
        }
    }

    /// <summary>
    /// Parsed like k: body["x"] must exist, and non-numeric text gives 0.
    /// </summary>
    public int x
    {
        get
        {
            int result = 0;
            int.TryParse(base.body["x"].ToString(), out result);
            return result;
        }
    }

    /// <summary>
    /// Parsed like k: body["y"] must exist, and non-numeric text gives 0.
    /// </summary>
    public int y
    {
        get
        {
            int result = 0;
            int.TryParse(base.body["y"].ToString(), out result);
            return result;
        }
    }

    /// <summary>
    /// Mail text from body["text"]; while body is null the getter returns the "Loading..."
    /// placeholder, and a missing or non-string entry reads as null through the as-cast.
    /// </summary>
    public string content
    {
        get
        {
            if (base.body == null)
            {
                return "Loading...";
            }
            return base.body["text"] as string;
        }
        set
        {
            // The setter needs a non-null body; it makes sure the key exists before assigning.
            if (!base.body.ContainsKey("text"))
            {
                base.body.Add("text", string.Empty);
            }
            base.body["text"] = value;
            // mailUpdated fires only after the text is stored, so listeners read the new value;
            // the null check skips the call when nobody subscribed.
            if (mailUpdated != null)
            {
                mailUpdated();
            }
        }
    }

    /// <summary>
    /// Portrait, Acronym, Name and Power each return the body value as text, or an empty string
    /// when the key is absent; all four need a non-null body.
    /// </summary>
    public string Portrait
    {
        get
        {
            if (base.body.ContainsKey("portrait"))
            {
                return base.body["portrait"].ToString();
            }
            return string.Empty;
        }
    }

    public string Acronym
    {
        get
        {
            if (base.body.ContainsKey("acronym"))
            {
                return base.body["acronym"].ToString();
            }
            return string.Empty;
        }
    }

    public string Name
    {
        get
        {
            if (base.body.ContainsKey("name"))
            {
                return base.body["name"].ToString();
            }
            return string.Empty;
        }
    }

    public string Power
    {
        get
        {
            if (base.body.ContainsKey("power"))
            {
                return base.body["power"].ToString();
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// True when body["winner_uid"] parses to the current player's uid.
    /// </summary>
    public bool Won
    {
        get
        {
            long winnerUid = -1L;
            // The value must be a string, or the as-cast yields null; TryParse writes its out
            // value in every case, 0 when parsing fails, so an absent or non-string winner_uid
            // compares 0 with the player's uid.
            long.TryParse(base.body["winner_uid"] as string, out winnerUid);
            return winnerUid != -1L && winnerUid == PlayerData.inst.uid;
        }
    }

    /// <summary>
    /// Decides which side of the battle the player is on, and the opponent and power getters below
    /// branch on it. The result is false when the attacker table is missing, its uid is not a
    /// string or it fails to parse, and those getters then treat the player as the defender.
    /// </summary>
    public bool IsAttacker
    {
        get
        {
            Hashtable attacker = base.body["attacker"] as Hashtable;
            if (attacker != null)
            {
                long uid = -1L;
                // A parsed uid only counts when it equals the player's own uid; any other attacker
                // means the player defended.
                if (long.TryParse(attacker["uid"] as string, out uid))
                {
            		return uid == PlayerData.inst.uid;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Name of the side the player is not on: the defender when the player attacked, otherwise the
    /// attacker. Returns an empty string when that side's table is missing, and null when its name
    /// is not a string.
    /// </summary>
    public string OpponentName
    {
        get
        {
            if (this.IsAttacker)
            {
                Hashtable defender = base.body["defender"] as Hashtable;
                if (defender != null)
                {
                    return defender["name"] as string;
                }
            }
            else
            {
                Hashtable attacker = base.body["attacker"] as Hashtable;
                if (attacker != null)
                {
                    return attacker["name"] as string;
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Alliance name of the opposing side, with the side chosen as in OpponentName, but it returns
    /// null rather than an empty string when the side table or its alliance table is missing.
    /// </summary>
    public string OpponentAllianceName
    {
        get
        {
            if (this.IsAttacker)
            {
                Hashtable defender = base.body["defender"] as Hashtable;
                if (defender != null)
                {
                    Hashtable alliance = defender["alliance"] as Hashtable;
                    if (alliance == null)
                    {
                        return null;
                    }
                    // An alliance table without "name" makes the indexer return null and ToString
                    // throw.
                    return alliance["name"].ToString();
                }
            }
            else
            {
                Hashtable attacker = base.body["attacker"] as Hashtable;
                if (attacker != null)
                {
                    Hashtable alliance = attacker["alliance"] as Hashtable;
                    if (alliance == null)
                    {
                        return null;
                    }
                    return alliance["name"].ToString();
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Same lookup as OpponentAllianceName, reading the alliance's "acronym" instead of its "name",
    /// with the same null results.
    /// </summary>
    public string OpponentAllianceTag
    {
        get
        {
            if (this.IsAttacker)
            {
                Hashtable defender = base.body["defender"] as Hashtable;
                if (defender != null)
                {
                    Hashtable alliance = defender["alliance"] as Hashtable;
                    if (alliance == null)
                    {
                        return null;
                    }
                    // An alliance table without "acronym" makes ToString throw here.
                    return alliance["acronym"].ToString();
                }
            }
            else
            {
                Hashtable attacker = base.body["attacker"] as Hashtable;
                if (attacker != null)
                {
                    Hashtable alliance = attacker["alliance"] as Hashtable;
                    if (alliance == null)
                    {
                        return null;
                    }
                    return alliance["acronym"].ToString();
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Power change of the player's own side, as end_power minus start_power, taken from the
    /// attacker table when IsAttacker is true and from the defender table otherwise. Missing or
    /// unparsable values count as 0: start 5000 and end 4200 give -800, and a missing start_power
    /// with end 4200 gives 4200.
    /// </summary>
    public int UserPowerChange
    {
        get
        {
            Hashtable side = this.IsAttacker ? (base.body["attacker"] as Hashtable) : (base.body["defender"] as Hashtable);
            int startPower = 0;
            if (side != null && side.ContainsKey("start_power"))
            {
                int.TryParse(side["start_power"].ToString(), out startPower);
            }
            int endPower = 0;
            if (side != null && side.ContainsKey("end_power"))
            {
                int.TryParse(side["end_power"].ToString(), out endPower);
            }
            // A missing side table leaves both values at 0, so the change is 0.
            return endPower - startPower;
        }
    }

    /// <summary>
    /// Mirror of UserPowerChange for the other side: the condition is negated, so a player who
    /// attacked sees the defender's change. Missing keys and a missing table are treated the same
    /// way, as 0.
    /// </summary>
    public int OpponentPowerChange
    {
        get
        {
            Hashtable side = (!this.IsAttacker) ? (base.body["attacker"] as Hashtable) : (base.body["defender"] as Hashtable);
            int startPower = 0;
            if (side != null && side.ContainsKey("start_power"))
            {
                int.TryParse(side["start_power"].ToString(), out startPower);
            }
            int endPower = 0;
            if (side != null && side.ContainsKey("end_power"))
            {
                int.TryParse(side["end_power"].ToString(), out endPower);
            }
            return endPower - startPower;
        }
    }

    /// <summary>
    /// Collects the food, silver, ore and wood amounts from body["resource"], adding only the keys
    /// that table holds, so the result has zero to four entries. With no "resource" key the result
    /// is empty.
    /// </summary>
    public Dictionary<string, long> Resource()
    {
        Dictionary<string, long> resources = new Dictionary<string, long>();
        if (base.body.ContainsKey("resource"))
        {
            // When present, the value must be a Hashtable, since ContainsKey is called on the
            // as-cast result.
            Hashtable resourceTable = base.body["resource"] as Hashtable;
            if (resourceTable.ContainsKey("food"))
            {
                // Each of the four keys is tested once, so Add never meets a duplicate key; the
                // values are read through Utils.TryParseLong.
                resources.Add("food", Utils.TryParseLong(resourceTable, "food"));
            }
            if (resourceTable.ContainsKey("silver"))
            {
                resources.Add("silver", Utils.TryParseLong(resourceTable, "silver"));
            }
            if (resourceTable.ContainsKey("ore"))
            {
                resources.Add("ore", Utils.TryParseLong(resourceTable, "ore"));
            }
            if (resourceTable.ContainsKey("wood"))
            {
                resources.Add("wood", Utils.TryParseLong(resourceTable, "wood"));
            }
        }
        return resources;
    }

    /// <summary>
    /// Opens one popup chosen by the mail type, then runs the base Display. Any type not named in a
    /// case falls to the default branch and gets the generic other-report popup.
    /// </summary>
    public override void Display()
    {
        switch (base.type)
        {
            case MailType.MAIL_TYPE_ALLIANCE_SYS_INVITE_TELEPORT:
                this.OpenSystemInviteTeleport();
                break;

            case MailType.MAIL_TYPE_PVE_BATTLE_REPORT:
                this.OpenMonsterReport();
                break;

            case MailType.MAIL_TYPE_DIG_TREASURE_COMPLETE:
                this.OpenDigReport();
                break;

            case MailType.MAIL_TYPE_KINGDOM_TASK_REPORT:
                this.OpenKingdomTaskReport();
                break;

            case MailType.MAIL_TYPE_RELOCATION:
                this.OpenRelocationReport();
                break;

            // Player, rally, super-rally and ANNI battles share the war report popup, and so does
            // the Merlin tower gather defend-lose mail, which therefore does not reach the gather
            // popup used for MAIL_TYPE_MERLIN_TOWER_GATHER.
            case MailType.MAIL_TYPE_PVP_BATTLE_REPORT:
            case MailType.MAIL_TYPE_RALLY_BATTLE_REPORT:
            case MailType.MAIL_TYPE_MERLIN_TOWER_GATHER_DEFEND_LOSE:
            case MailType.MAIL_TYPE_SUPER_RALLY_BATTLE_REPORT:
            case MailType.MAIL_TYPE_ANNI_BATTLE_REPORT:
                this.OpenWarReport();
                break;

            case MailType.MAIL_TYPE_PVP_SCOUT_REPORT:
                this.OpenScoutReport();
                break;

            // These notice types reach the same popup as the default branch.
            case MailType.MAIL_TYPE_PVP_BE_SCOUTED_REPORT:
            case MailType.MAIL_TYPE_PVP_BE_RALLIED:
            case MailType.MAIL_TYPE_PVP_RALLY_CANCEL:
            case MailType.MAIL_TYPE_PVP_ENCAMP_BACK:
            case MailType.MAIL_TYPE_ALLIANCE_REINFORCE_ARRIVED:
            case MailType.MAIL_TYPE_ALLIANCE_CANCEL_RALLY:
            case MailType.MAIL_TYPE_ALLIANCE_GVE_CANCEL_RALLY:
            case MailType.MAIL_TYPE_PVE_MISS_TARGET:
            case MailType.MAIL_TYPE_GVE_MISS_TARGET:
            case MailType.MAIL_TYPE_VISIT_NPC_MISS_TARGET:
            case MailType.MAIL_TYPE_PVP_SUPER_DEFEND:
            case MailType.MAIL_TYPE_PVP_SUPER_RALLY_CANCEL:
            case MailType.MAIL_TYPE_PVP_BE_SUPER_RALLIED:
            case MailType.MAIL_TYPE_ALLIANCE_CANCEL_SUPER_RALLY:
                this.OpenOtherReport();
                break;

            // Gather reports pass the body table itself to the popup, not data["data"].
            case MailType.MAIL_TYPE_GATHERING_REPORT:
                this.OpenGatherReport();
                break;

            case MailType.MAIL_TYPE_MERLIN_TOWER_GATHER:
                this.OpenMerlinTowerGatherReport();
                break;

            // Refusal and kick-out mails share one alliance popup.
            case MailType.MAIL_TYPE_ALLIANCE_REFUSE:
            case MailType.MAIL_TYPE_ALLIANCE_KICKOUT:
                this.OpenAllianceIOReport();
                break;

            case MailType.MAIL_TYPE_ALLIANCE_TELEPORT:
                this.OpenTeleportInviteReport();
                break;


            case MailType.MAIL_TYPE_SYSTEM_FIRST_BLOOD:
                this.OpenFirstBloodReport();
                break;

            // This helper can end with only a toast and no popup, depending on the stronghold
            // level.
            case MailType.MAIL_TYPE_ALLIANCE_DONATION:
                this.OpenAllianceDonationReport();
                break;

            case MailType.MAIL_TYPE_GVE_BATTLE_REPORT:
                this.OpenGVEReportReport();
                break;

            case MailType.MAIL_TYPE_GVE_REWARDS_REPORT:
                this.OpenGVERewardsReport();
                break;

            // Seven reward-style types share the activity rewards popup.
            case MailType.MAIL_TYPE_SYSTEM_INTEGRAL_REWARD:
            case MailType.MAIL_TYPE_ALLIANCE_FIRST_JOIN:
            case MailType.MAIL_TYPE_ALLIANCE_PAYMENT_PACKAGE:
            case MailType.MAIL_TYPE_SYSTEM_KNIGHT_STAGE_REWARD:
            case MailType.MAIL_TYPE_SYSTEM_KNIGHT_PERSON_RANK:
            case MailType.MAIL_TYPE_SYSTEM_KNIGHT_ALLIANCE_RANK:
            case MailType.MAIL_TYPE_VISIT_NPC_REPORT:
                this.OpenActivityRewardsReport();
                break;

            case MailType.MAIL_TYPE_ALLIANCE_TRADE_ARRIVED:
            case MailType.MAIL_TYPE_SYSTEM_GOODS_TRAID:
                this.OpenAllianceTradeReport();
                break;

            case MailType.MAIL_TYPE_DISASTROUS_REPORT:
                this.OpenDisastrousReport();
                break;

            case MailType.MAIL_TYPE_ALLIANCE_HIGHLORD:
                this.OpenAllianceLordChangeReport();
                break;

            // Newcomer items and the VIP trial both use the fresher rewards popup.
            case MailType.MAIL_TYPE_SYSTEM_FRESHER_ITEMS:
            case MailType.MAIL_TYPE_SYSTEM_VIP_TRY:
                this.OpenFresherRewardsReport();
                break;

            case MailType.MAIL_TYPE_KNIGHT_REPORT:
                this.OpenKnightReport();
    		    break;

            // Demolished and disappeared alliance hospitals share one popup.
            case MailType.MAIL_TYPE_ALLIANCE_HOSPITAL_DEMOLISH:
            case MailType.MAIL_TYPE_ALLIANCE_HOSPITAL_DISAPPEAR:
                this.OpenAllianceHospitalReport();
    	    	break;

            case MailType.MAIL_TYPE_RAB_BATTLE_REPORT:
                this.OpenAllianceBossReport();
                break;

            case MailType.MAIL_TYPE_KINGDOM_BOSS_BATTLE_REPORT:
                this.OpenKingdomBossReport();
                break;

            case MailType.MAIL_TYPE_ALLIANCE_BOSS_FINISH:
                this.OpenAllianceBossResult();
                break;

            case MailType.MAIL_TYPE_SYSTEM_ALLIANCE_BOSS_REWARD:
                this.OpenAllianceBossRewardResult();
                break;

            case MailType.MAIL_TYPE_DRAGON_ALTER_RESULT:
                this.OpenDragonAlterResult();
                break;

            // Package and gold purchases and the mystery shop purchase share one success popup;
            // daily packages, with or without a subscription, go to a separate popup below.
            case MailType.MAIL_TYPE_SYSTEM_PAYMENT_PACKAGE_SUCCESS:
            case MailType.MAIL_TYPE_SYSTEM_PAYMENT_GOLD_SUCCESS:
            case MailType.MAIL_TYPE_MERLIN_TRIALS_MYSTERY_SHOP_BUY:
                this.OpenIAPSuccessReport();
                break;

            case MailType.MAIL_TYPE_SYSTEM_PAYMENT_DAILY_PACKAGE_WITH_SUBSCRIPTION_SUCCESS:
            case MailType.MAIL_TYPE_SYSTEM_PAYMENT_DAILY_PACKAGE_NO_SUBSCRIPTION_SUCCESS:
                this.OenIAPDailySuccessReport();
                break;

            case MailType.MAIL_TYPE_ALLIANCE_ACHIEVEMENT_REWARD:
                this.OpenAllianceAhievementReport();
                break;

            // Completed and failed alliance sacrifices share one popup.
            case MailType.MAIL_TYPE_ALLIANCE_SACRIFICE_COMPLATE:
            case MailType.MAIL_TYPE_ALLIANCE_SACRIFICE_FAILED:
                this.OpenAllianceSacrificeReport();
                break;

            case MailType.MAIL_TYPE_FESTIVAL_EVENT_REPORT:
                this.OpenFestivalBossReport();
                break;

            case MailType.MAIL_TYPE_SYSTEM_EXCALIBUR_RECEIVE:
            case MailType.MAIL_TYPE_SYSTEM_EXCALIBUR_DISAPPEAR:
                this.OpenExcaliburReport();                
                break;

            case MailType.MAIL_TYPE_SYSTEM_ARTIFACT_DROP:
                this.OpenArtifactReport();
                break;
            // Normal and hidden auctions share one rewards popup.
            case MailType.MAIL_TYPE_SYSTEM_AUCTION_NORMAL:
            case MailType.MAIL_TYPE_SYSTEM_AUCTION_HIDDEN:
                this.OpenAuctionRewardsReport();
                break;
            case MailType.MAIL_TYPE_SYSTEM_TRADING_HALL_NOTIFY:
                this.OpenTradingHallReport();
                break;
            case MailType.MAIL_TYPE_SYSTEM_TRADING_HALL_EXPIRE:
                this.OnTradingHallExpiredReport();
                break;
            case MailType.MAIL_TYPE_SYSTEM_CHAPEL_SPIRIT:
                this.OnChapelReport();
                break;
            default:          
                this.OpenOtherReport();
                break;
        }

        // The base call runs after whichever branch was taken, including the donation case that
        // may show only a toast.
        base.Display();
    }

    /// <summary>
    /// Wraps data["data"] under a new "data" key and passes this mail alongside it in the
    /// Parameter; most helpers below build their popup input the same way and differ only in the
    /// popup path.
    /// </summary>
    private void OpenTradingHallReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("TradingHall/TradingHallMailPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    /// <summary>
    /// Expired trading hall mails get their own popup, with the same wrapped input.
    /// </summary>
    private void OnTradingHallExpiredReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("TradingHall/TradingHallExpiredMailPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    /// <summary>
    /// Opens the chapel popup with the wrapped data.
    /// </summary>
    private void OnChapelReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Mail/ChapelReportPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }
        
    private void OpenAuctionRewardsReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Activity/AuctionRewardsPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenArtifactReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Report/AritfactReportPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

	private void OpenExcaliburReport()
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add("data", this.data["data"]);
		UIManager.inst.OpenPopup("Report/ExcaliburReportPopup", new BaseReportPopup.Parameter
		{
			hashtable = hashtable,
			mail = this
		});
	}

    private void OpenIAPSuccessReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Mail/IAPSuccessPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    /// <summary>
    /// Opens the daily-package purchase popup with the wrapped data.
    /// </summary>
    private void OenIAPDailySuccessReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Mail/IAPDailySuccessPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenAllianceAhievementReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Mail/AllianceAhievementMailPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenAllianceSacrificeReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Mail/AllianceSacrificePopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenFresherRewardsReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Activity/FresherRewardsPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenAllianceLordChangeReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("AllianceMail/AllianceLordChangePopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenAllianceTradeReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("AllianceMail/AllianceTradePopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenActivityRewardsReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Activity/ActivityRewardsPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenFestivalBossReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Report/FestivalBossReport", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    /// <summary>
    /// Gates the donation popup on the stronghold level: when the alliance_donate_min_level config
    /// entry exists and exceeds the stronghold's level, only a toast is shown. If the entry is
    /// missing, no check runs and the popup opens.
    /// </summary>
    private void OpenAllianceDonationReport()
    {
        GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("alliance_donate_min_level");
        if (data != null)
        {
            int minLevel = data.ValueInt;
            // The comparison is strictly greater, so an equal level passes: a minimum of 10 with
            // stronghold level 8 shows the toast with num set to "10", while level 10 opens the
            // popup.
            if (minLevel > CityManager.inst.mStronghold.mLevel)
            {
                Dictionary<string, string> para = new Dictionary<string, string>();
                para.Add("num", minLevel.ToString());
                string tipText = I2.Loc.ScriptLocalization.GetWithPara("toast_item_requirement_tip", para, true);
                // The toast stays for 3 seconds, and the return skips the popup.
                UIManager.inst.toast.Show(tipText, null, 3f, false);
                return;
            }
        }
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("AllianceMail/AllianceDonationPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenFirstBloodReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Report/FirstKillReportPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenGVEReportReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Report/GVEWarReportPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenGVERewardsReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Report/GVERewardsPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenTeleportInviteReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("AllianceMail/TeleportInvitePopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenAllianceIOReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("AllianceMail/AllianceIOPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenSystemInviteTeleport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("AllianceMail/SystemTeleportInvitePopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenMonsterReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Report/MonsterReportPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    /// <summary>
    /// Dig and kingdom task reports share TreasureMapReportPopup; only the isKingdomTask flag tells
    /// the popup which of the two it shows.
    /// </summary>
    private void OpenDigReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Report/TreasureMapReportPopup", new TreasureMapReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this,
            isKingdomTask = false
        });
    }

    /// <summary>
    /// Same popup and wrapped input as OpenDigReport, with isKingdomTask set to true.
    /// </summary>
    private void OpenKingdomTaskReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Report/TreasureMapReportPopup", new TreasureMapReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this,
            isKingdomTask = true
        });
    }
    private void OpenRelocationReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Report/RelocationReportPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    /// <summary>
    /// Passes data["data"] directly instead of wrapping it, so the popup gets the inner table; that
    /// table is null when the value is not a Hashtable.
    /// </summary>
    private void OpenScoutReport()
    {
        UIManager.inst.OpenPopup("ScoutReportPopup", new ScoutReportPopup.Parameter
        {
            hashtable = (this.data["data"] as Hashtable),
            mail = this
        });
    }

    /// <summary>
    /// Builds a ScoutReportPopup.Parameter while opening the alliance hospital popup, and passes
    /// the inner table directly.
    /// </summary>
    private void OpenAllianceHospitalReport()
    {
        UIManager.inst.OpenPopup("AllianceHospitalMailPopup", new ScoutReportPopup.Parameter()
        {
            hashtable = (this.data["data"] as Hashtable),
            mail = this
        });
    }

    /// <summary>
    /// The kingdom boss, alliance boss and dragon altar helpers that follow also pass the inner
    /// table directly rather than a wrapper.
    /// </summary>
    private void OpenKingdomBossReport()
    {
        UIManager.inst.OpenPopup("Report/KingdomBossReportPopup", new BaseReportPopup.Parameter()
        {
            hashtable = (this.data["data"] as Hashtable),
            mail = this
        });
    }

    private void OpenAllianceBossReport()
    {
        UIManager.inst.OpenPopup("Report/AllianceBossReportPopup", new BaseReportPopup.Parameter()
        {
            hashtable = (this.data["data"] as Hashtable),
            mail = this
        });
    }

    private void OpenAllianceBossResult()
    {
        UIManager.inst.OpenPopup("Report/AllianceBossResultReportPopup", new BaseReportPopup.Parameter()
        {
            hashtable = (this.data["data"] as Hashtable),
            mail = this
        });
    }

    private void OpenAllianceBossRewardResult()
    {
        UIManager.inst.OpenPopup("Report/AllianceBossRewardsMailPopup", new BaseReportPopup.Parameter()
        {
            hashtable = (this.data["data"] as Hashtable),
            mail = this
        });
    }

    private void OpenDragonAlterResult()
    {
        UIManager.inst.OpenPopup("Report/DragonAltarReportPopup", new BaseReportPopup.Parameter()
        {
            hashtable = (this.data["data"] as Hashtable),
            mail = this
        });
    }

    /// <summary>
    /// Wraps data["data"] under "data", unlike OpenOtherReport, which passes the inner table
    /// itself.
    /// </summary>
    private void OpenWarReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Report/WarReportPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    /// <summary>
    /// The fallen knight popup gets the wrapped data.
    /// </summary>
    private void OpenKnightReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("FallenKnightReportPopup", new BaseReportPopup.Parameter
        {
            hashtable = hashtable,
            mail = this
        });
    }

    private void OpenDisastrousReport()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("data", this.data["data"]);
        UIManager.inst.OpenPopup("Report/DisastrousReportPopup", new BaseReportPopup.Parameter()
        {
            hashtable = hashtable,
            mail = this
        });
    }

    /// <summary>
    /// Generic popup for the default branch and the listed notice types; it receives data["data"]
    /// directly, null if that value is not a Hashtable.
    /// </summary>
    private void OpenOtherReport()
    {
        UIManager.inst.OpenPopup("Mail/OtherReportPopup", new BaseReportPopup.Parameter
        {
            hashtable = (this.data["data"] as Hashtable),
            mail = this
        });
    }

    /// <summary>
    /// Passes body rather than anything from data, so the gather popup reads the same table as this
    /// class's getters.
    /// </summary>
    private void OpenGatherReport()
    {
        UIManager.inst.OpenPopup("Mail/GatherReportPopup", new BaseReportPopup.Parameter
        {
            hashtable = this.body,
            mail = this
        });
    }

    /// <summary>
    /// Takes the same body-based input as OpenGatherReport, for the Merlin tower gather popup.
    /// </summary>
    private void OpenMerlinTowerGatherReport()
    {
        UIManager.inst.OpenPopup("Mail/MerlinTowerGatherReportPopup", new BaseReportPopup.Parameter
        {
            hashtable = this.body,
            mail = this
        });
    }

    private void OpenReinforceReport()
    {
    }

    private void OpenRallyReport()
    {
    }
}
