/*
 * Turns a mail's hashtable into a system mail. ApplyData lets the base class load its fields
 * first, then parses the attachment into a Reward. Depending on the mail type, it then reads
 * either a target app version or a localized link. Display picks a popup by mail type and passes
 * it this mail. CanReceiveAttachment allows claiming only once the link has been clicked, tracked
 * per user in PlayerPrefsEx. For version mails it also requires the installed app version to reach
 * targetVersion, with both versions using the same numeric encoding.
 */
using System.Collections.Generic;
using System.Collections;

public class SystemMessage : AbstractMailEntry
	{
		/// <summary>
		/// Joined with mailID so each mail keeps its own clicked flag in PlayerPrefsEx.
		/// </summary>
		private const string LINK_MAIL_PREFS_KEY = "link_mail_prefs_key";

		public string link = string.Empty;
		/// <summary>
		/// Reads as 0 until set; CanReceiveAttachment only treats the value 1 as clicked, so any
		/// other stored value keeps the attachment locked.
		/// </summary>
		public int linkClicked
		{
			get
			{
				return PlayerPrefsEx.GetIntByUid (LINK_MAIL_PREFS_KEY + this.mailID, 0);
			}
			set
			{
				PlayerPrefsEx.SetIntByUid(LINK_MAIL_PREFS_KEY + this.mailID, value);
			}
		}
		public Reward reward;
		public double targetVersion;

		/// <summary>
		/// ConfigReward runs for every type, but version and link setup are exclusive, so a version
		/// mail keeps an empty link and passes the link check in CanReceiveAttachment.
		/// </summary>
		public override void ApplyData (Hashtable ht)
		{
			base.ApplyData (ht);
			ConfigReward ();
			if (type == MailType.MAIL_TYPE_SYSTEM_VERSION)
			{
				ConfigVersion ();
			}
			else
			{
				ConfigLink ();
			}
		}

		void ConfigLink()
		{
			// Only the first params entry is read; a missing or empty params list leaves link
			// empty.
			ArrayList paramList = HtBody ["params"] as ArrayList;
			if (paramList == null || paramList.Count < 1)
			{
				return;
			}
			Hashtable item = paramList [0] as Hashtable;
			if (item != null)
			{
                // A per-language link_list takes priority; the plain link is used only when that
                // table lacks the current language. If link_list exists but is not a Hashtable,
                // link stays empty.
                if (item.ContainsKey("link_list"))
                {
                    var linkList = item["link_list"] as Hashtable;
                    var language = QuadaNo.Localization.Instance.CurrentLanguage;
                    if (linkList != null)
                    {
                        if (linkList.ContainsKey(language))
                        {
                            link = linkList[language].ToString();
                            // Fills placeholder {0} with the user name and {1} with IxnelixID; if
                            // formatting throws, the unformatted template already assigned is
                            // kept.
                            try
                            {
                                link = string.Format(link, PlayerData.inst.userData.userName, AccountManager.Instance.IxnelixID);
                            }
                            catch
                            {
                            }
                        }
                        else if (item.ContainsKey("link"))
                        {
                            link = item["link"].ToString();
                            try
                            {
                                link = string.Format(link, PlayerData.inst.userData.userName, AccountManager.Instance.IxnelixID);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                else if (item.ContainsKey ("link"))
				{
					link = item ["link"].ToString ();
					try
					{
						link = string.Format(link, PlayerData.inst.userData.userName, AccountManager.Instance.IxnelixID);
					}
					catch
					{
					}
				}
			}
		}

		void ConfigVersion()
		{
			ArrayList paramList = HtBody ["params"] as ArrayList;
			if (paramList == null || paramList.Count < 1)
			{
				return ;
			}
			Hashtable item = paramList [0] as Hashtable;
			if (item != null)
			{
				// Five decimal digits per dot-separated part, rightmost part lowest: "1.2.3" gives
				// 3 + 2·10^5 + 1·10^10 = 10000200003, so versions compare as plain numbers while
				// each part stays below 100000.
				targetVersion = 0;
				string versionStr = item ["version"].ToString ();
				string [] versionList = versionStr.Split (new char [] { '.' } ,int.MaxValue);
				for ( int i = versionList.Length - 1; i >= 0; i--)
				{
					int value = 0;
					DB.DatabaseTools.UpdateData(versionList [i], ref value);
					targetVersion += System.Math.Pow(10d, (versionList.Length - i - 1) * 5) * value;
				}
			}
		}

		void ConfigReward()
		{
			Hashtable rewardTable = data ["attachment"] as Hashtable;
			if (rewardTable == null)
			{
				return;
			}
			// A Reward exists only when an attachment table is present; each category left absent
			// stays null or 0.
			reward = new Reward ();
			if (rewardTable.ContainsKey ("resource"))
			{
				reward.resources = new List<ResourceReward> ();
				Hashtable resourceTable = rewardTable ["resource"] as Hashtable;
				// A missing or non-table "resource" value makes resourceTable null and this loop throw.
				foreach (DictionaryEntry it in resourceTable)
				{
					int value = 0;
					try
					{
						// An entry whose value fails to convert is dropped silently instead of
						// aborting the rest of the attachment.
						DB.DatabaseTools.UpdateData (it.Value.ToString (), ref value);
						ResourceReward eReward = new ResourceReward ()
						{
							resourceName = it.Key.ToString (),
							amount = value
						};
						reward.resources.Add (eReward);
					}
					catch
					{
					}
				}
			}

			if (rewardTable.ContainsKey ("item"))
			{
				reward.items = new List<ItemReward> ();
				Hashtable itemTable = rewardTable ["item"] as Hashtable;
				foreach (DictionaryEntry it in itemTable)
				{
					long internalID = 0;
					int value = 0;
					try
					{
						// Keys are item IDs and values are counts; an entry 1001 → 5 that converts
						// cleanly yields internalID 1001, amount 5.
						DB.DatabaseTools.UpdateData (it.Key.ToString (), ref internalID);
						DB.DatabaseTools.UpdateData (it.Value.ToString (), ref value);
						ItemReward iReward = new ItemReward ()
						{
							internalID = internalID,
							amount = value
						};
						reward.items.Add (iReward);
					}
					catch
					{
					}
				}
			}

			if (rewardTable.ContainsKey ("gold"))
			{
				long value = 0;
				try
				{
					// On a parse failure the error is logged and value stays 0, yet goldReward is
					// still created, with amount 0.
					value = Utils.TryParseLong(rewardTable, "gold");
				}
				catch
				{
					D.error("Mail gold is not int num");
				}
				reward.goldReward = new GoldReward ()
				{
					amount = value
				};
			}

			if (rewardTable.ContainsKey ("fund"))
			{
				long value = 0;
				try
				{
					// As with gold, a failed parse logs an error and leaves fund at 0.
					value = Utils.TryParseLong(rewardTable,"fund");
				}
				catch
				{
					D.error("Mail fund is not int num");
				}
				reward.fund = value;
			}

			if (rewardTable.ContainsKey ("honor"))
			{
				long value = 0;
				try
				{
					// A failed parse logs an error and leaves honor at 0.
					value = Utils.TryParseLong(rewardTable,"honor");
				}
				catch
				{
					D.error("Mail honor is not int num");
				}
				reward.honor = value;
			}
		}

		public override void Display ()
		{
			// Only some popups receive this table wrapping the mail's data entry; the update,
			// abyss and default popups get just the mail.
			Hashtable table = new Hashtable ();
			table.Add ("data", data["data"]);
			if (type == MailType.MAIL_TYPE_ACCOUNT_MIGRATE)
			{
				UI.UIManager.inst.OpenPopup ("Mail/AccountMoveMailPopup", new BaseReportPopup.Parameter () {
					hashtable = table,
					mail = this
				});
			}
			else if (type == MailType.MAIL_TYPE_SYSTEM_INTEGRAL_REWARD)
			{
				UI.UIManager.inst.OpenPopup ("Activity/ActivityRewardsPopup", new BaseReportPopup.Parameter () {
					hashtable = table,
					mail = this
				});
			}
			else if (type == MailType.MAIL_TYPE_SYSTEM_VERSION)
			{
				UI.UIManager.inst.OpenPopup ("Mail/UpdateMailPopup", new BaseReportPopup.Parameter () {
					mail = this
				});
			}
			else if (type == MailType.MAIL_TYPE_SYSTEM_RECOMMEND_ALLIANCE)
			{
				UI.UIManager.inst.OpenPopup ("Mail/AllianceRecommendMailPopup", new BaseReportPopup.Parameter ()  {
					hashtable = table,
					mail = this
				});
			}
			else if (type == MailType.MAIL_TYPE_SYSTEM_ABYSS_RESULT_NOTICE)
			{
				UI.UIManager.inst.OpenPopup ("Mail/AbyssMailPopup", new BaseReportPopup.Parameter () {
					mail = this
				});
			}
			else if (type == MailType.MAIL_TYPE_SYSTEM_ANNIVERSARY_KINGS_START || type == MailType.MAIL_TYPE_SYSTEM_ANNIVERSARY_START ||
				type == MailType.MAIL_TYPE_SYSTEM_ANNIVERSARY_END || type == MailType.MAIL_TYPE_WORLD_BOSS_START)
			{
				UI.UIManager.inst.OpenPopup ("Mail/AnnKingArenaOpenClosePopup", new BaseReportPopup.Parameter () {
					hashtable = table,
					mail = this
				});
			}
			else if (type == MailType.MAIL_TYPE_PERSONAL_ACHIEVEMENT_REWARD)
			{
				UI.UIManager.inst.OpenPopup ("Mail/PersonalAhievementMailPopup", new BaseReportPopup.Parameter () {
					hashtable = table,
					mail = this
				});
			}
			else if(type == MailType.MAIL_TYPE_WONDER_ADD_TROOPS_STATIONED ||
				type == MailType.MAIL_TYPE_WONDER_ADD_TROOPS_THRONE_LOST ||
				type == MailType.MAIL_TYPE_SYSTEM_USE_MAGIC_HEAL ||
				type == MailType.MAIL_TYPE_SYSTEM_MAGIC_HEALED)
			{
				UI.UIManager.inst.OpenPopup ("Mail/OtherReportPopup", new BaseReportPopup.Parameter () 
				{
					hashtable = table,
					mail = this
				});
			}
			else
			{
				UI.UIManager.inst.OpenPopup ("Mail/SystemMailPopup", new BaseReportPopup.Parameter () {
					mail = this
				});
			}
			// Base handling runs after whichever popup was opened.
			base.Display ();
		}

		public override bool CanReceiveAttachment ()
		{
			// A mail with a link stays locked until linkClicked is 1; a version mail also needs
			// the installed version to reach targetVersion before the base rules decide.
			if (string.IsNullOrEmpty(link) || linkClicked == 1)
			{
				if (type != MailType.MAIL_TYPE_SYSTEM_VERSION || GetCurrentVersion() >= targetVersion)
				{
					return base.CanReceiveAttachment();
				}
			}
			return false;
		}

		/// <summary>
		/// Same encoding as ConfigVersion applied to AppMajorVersion, so the result compares
		/// directly with targetVersion.
		/// </summary>
		public double GetCurrentVersion()
		{
			double currentVersion = 0;
			string [] versionList = NativeManager.inst.AppMajorVersion.Split (new char [] { '.' } ,int.MaxValue);
			for ( int i = versionList.Length - 1; i >= 0; i--)
			{
				int value = 0;
				DB.DatabaseTools.UpdateData(versionList [i], ref value);
				currentVersion += System.Math.Pow(10d, (versionList.Length - i - 1) * 5) * value;
			}
			return currentVersion;
		}

		public class ItemReward{
			public long internalID;
			public int amount;
		}
		public class ResourceReward{
			public string resourceName;
			public int amount;
		}
		public class GoldReward{
			public long amount;
		}
		/// <summary>
		/// Collects the parsed attachment parts; lists stay null and numbers 0 for categories the
		/// attachment lacks.
		/// </summary>
		public class Reward{
			public List<ItemReward> items;
			public List<ResourceReward> resources;
			public GoldReward goldReward;
			public long fund;
			public long honor;
		}
	}
