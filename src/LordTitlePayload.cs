/*
 * Keeps the player's lord title (portrait frame) state in one shared instance, created on first
 * use, and wraps the server calls that read, unlock and activate titles. Replies to
 * player:getLordTitles and Item:useConsumableItem go through Decode, which rebuilds
 * ActivatedAvatorDict and then raises OnLordTitleDataUpdate. The lock checks, the time suffixes
 * and the benefit popup all read that dictionary. Per-user prefs hold a "new" flag for each title,
 * and these flags are counted for badges. The UI helpers read LordTitleMainInfo config and attach
 * a frame texture and a sprite animation as named children of a portrait UITexture, reusing those
 * children on later calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UI;

public class LordTitlePayload
{
    /// <summary>
    /// With the title id appended, this gives the per-user pref key for the flag that IsAvatorNew
    /// reads and GetUnlockedStatusCount counts.
    /// </summary>
    private const string LORD_TITLE_HAS_UNLOCKED_PREFIX = "lord_title_has_unlocked_";
    /// <summary>
    /// The effect and frame are found again by these child names, so repeated calls reuse them
    /// instead of adding duplicates.
    /// </summary>
    private const string AVATOR_EFFECT_NAME = "custom_user_avator_effect";
    private const string AVATOR_OBJECT_NAME = "custom_user_avator";
    private const float AVATOR_SIZE_FACTOR = 1.65f;
    /// <summary>
    /// This is the default depth added to the portrait's depth so the frame draws above it.
    /// </summary>
    private const int AVATOR_DEPTH_OFFSET = 1;
    /// <summary>Depth offsets of the title frame over a portrait, by where the portrait is shown.</summary>
    public static class HeadIconType { public const int Header = AVATOR_DEPTH_OFFSET; }

	/// <summary>
	/// Raised at the end of every Decode that receives non-null data, even when the reply had no
	/// lord_titles entry.
	/// </summary>
	public Action OnLordTitleDataUpdate;

    /// <summary>
    /// Backing field for Instance; it is created the first time Instance is read.
    /// </summary>
    private static LordTitlePayload _instance = null;
    /// <summary>
    /// Maps a title id to its decoded server value: -1 means unlocked with no expiry, and any other
    /// value is used as a job id whose remaining time decides the lock.
    /// </summary>
    private Dictionary<long, long> _activatedAvatorDict = new Dictionary<long,long>();

    public static LordTitlePayload Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new LordTitlePayload();
            }

            return _instance;
        }
    }

    public string CityImagePath
    {
        get
        {
            // Clamps the city level into 1..CityPrefabNames.Length, so level 0 gives lv1 and a
            // level past the prefab count gives the highest one.
            int cityLv = (int)Mathf.Min(Mathf.Max(1, PlayerData.inst.playerCityData.level), MapUtils.CityPrefabNames.Length);
            return string.Format("Prefab/Tiles/tiles_stronghold_lv{0}", cityLv);
        }
    }

    public Dictionary<long, long> ActivatedAvatorDict
    {
        get { return _activatedAvatorDict; }
    }

    /// <summary>
    /// Uses one of the title's items through the item port. On success the reply is decoded into
    /// ActivatedAvatorDict before the callback runs. On failure the callback is not called.
    /// </summary>
    public void UnlockAvatorTitle(long lordTitleId, Action<bool, object> callback = null)
    {
        // This is 0 when no lord_title item maps to the title, and that 0 is then sent as item_id.
        long itemId = GetItemIdByAvator(lordTitleId);
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("item_id", itemId);
        postData.Add("city_id", PlayerData.inst.cityId);
        postData.Add("amount", 1);

        MessageHub.inst.GetPortByAction("Item:useConsumableItem").SendRequest(postData, (bool ret, object orgData) =>
        {
            if (ret)
            {
                Decode(orgData as Hashtable);
                if (callback != null)
                {
                    callback(ret, orgData);
                }
            }
        }, true);
    }

    public string GetLordTitleName(long lordTitleId)
    {
        LordTitleMainInfo info = ConfigManager.inst.DB_LordTitleMain.Get(lordTitleId);
        if (info != null)
        {
            return info.LocName;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns the internalId of the lord_title item whose Param1 equals the title's config id.
    /// Returns 0 when a config lookup fails or no item matches.
    /// </summary>
    public long GetItemIdByAvator(long lordTitleId)
    {
        List<ItemStaticInfo> lordTitleItemList = ConfigManager.inst.DB_Items.GetItemListByType(ItemBag.ItemType.lord_title);
        LordTitleMainInfo info = ConfigManager.inst.DB_LordTitleMain.Get(lordTitleId);

        if (lordTitleItemList != null && info != null)
        {
            foreach (ItemStaticInfo item in lordTitleItemList)
            {
                if (item.Param1 == info.id)
                {
                    return item.internalId;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// A title is unlocked when its entry is -1, or when its entry names a job with time left. No
    /// entry, a missing job and an expired job all count as locked: for example, entry 5012 with
    /// job 5012 at 0 seconds left returns true.
    /// </summary>
    public bool IsAvatorLocked(long lordTitleId)
    {
        if (_activatedAvatorDict.ContainsKey(lordTitleId))
        {
            if (_activatedAvatorDict[lordTitleId] == -1)
            {
                return false;
            }

            JobHandle job = JobManager.Instance.GetJob(_activatedAvatorDict[lordTitleId]);
            if (job != null && job.LeftTime() > 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Activated means currently worn: the id equals the title stored on the user data, whatever
    /// its lock state.
    /// </summary>
    public bool IsAvatorActivated(long lordTitleId)
    {
        return lordTitleId == PlayerData.inst.userData.LordTitle;
    }

    /// <summary>
    /// Returns the bag quantity of the title's item, or 0 when the player holds none or no item
    /// maps to the title.
    /// </summary>
    public long GetItemCountByAvator(long lordTitleId)
    {
        DB.ConsumableItemData data = DB.DBManager.inst.DB_Item.Get(GetItemIdByAvator(lordTitleId));
        if (data != null)
        {
            return data.quantity;
        }

        return 0;
    }

    /// <summary>
    /// Formats the fixed duration of the title's item, read as seconds from Param2, as a localized
    /// "(...)" suffix. Returns empty when config is missing or Param2 is empty, unparsable or not
    /// positive.
    /// </summary>
    public string GetAvatorNameFixedTimeSuffix(long lordTitleId)
    {
        string content = string.Empty;

        LordTitleMainInfo info = ConfigManager.inst.DB_LordTitleMain.Get(lordTitleId);
        if (info != null)
        {
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(info.itemId);
            if (itemInfo != null && !string.IsNullOrEmpty(itemInfo.Param2))
            {
                long leftTime = 0;
                long.TryParse(itemInfo.Param2, out leftTime);
                if (leftTime > 0)
                {
                    // For example, 90000 seconds gives 1 day, 1 hour and 0 minutes, and 5400
                    // seconds gives 0 days, 1 hour and 30 minutes.
                    int leftDays = (int)(leftTime / (3600 * 24));
                    int leftHours = (int)((leftTime % (3600 * 24)) / 3600);
                    int leftMinutes = (int)((leftTime % 3600) / 60);
                    Dictionary<string, string> para = new Dictionary<string, string>();
                    if (leftDays > 0)
                    {
                        // With at least one day, the text shows days with hours as a fraction.
                        // 90000 becomes 1 + 1/24, shown with N1 as 1.0; whole days show without
                        // decimals.
                        if (leftHours == 0)
                        {
                            para.Add("0", leftDays.ToString());
                        }
                        else
                        {
                            para.Add("0", string.Format("{0:N1}", leftDays + leftHours / 24.0f));
                        }

                        content = string.Format("({0})", I2.Loc.ScriptLocalization.GetWithPara("id_lord_title_prescription_day", para));
                    }
                    else
                    {
                        // Under one day, the text shows hours with minutes as a fraction: 5400
                        // seconds shows 1.5 and 1800 seconds shows 0.5.
                        if (leftMinutes == 0)
                        {
                            para.Add("0", leftHours.ToString());
                        }
                        else
                        {
                            para.Add("0", string.Format("{0:N1}", leftHours + leftMinutes / 60.0f));
                        }

                        content = string.Format("({0})", I2.Loc.ScriptLocalization.GetWithPara("id_lord_title_prescription_hour", para));
                    }
                }
            }
        }

        return content;
    }

    /// <summary>
    /// Shows the remaining time of a timed unlock, read from the job named in ActivatedAvatorDict.
    /// Returns empty for unknown, permanent (-1) or expired titles. Without usePrefix the result is
    /// "(time)"; with it, the localized time-left label goes inside the parentheses before the
    /// time.
    /// </summary>
    public string GetAvatorNameTimeSuffix(long lordTitleId, bool usePrefix = false)
    {
        string content = string.Empty;

        if (_activatedAvatorDict.ContainsKey(lordTitleId))
        {
            if (_activatedAvatorDict[lordTitleId] != -1)
            {
                JobHandle job = JobManager.Instance.GetJob(_activatedAvatorDict[lordTitleId]);
                if (job != null && job.LeftTime() > 0)
                {
                    long leftTime = job.LeftTime();
                    content = string.Format(usePrefix ? "{0}" : "({0})", Utils.FormatTime(leftTime, true, false, false));
                    if (usePrefix)
                    {
                        content = string.Format("({0}{1})", Utils.XLAT("march_send_march_time_left"), content);
                    }
                }	
            }
        }

        return content;
    }

    /// <summary>
    /// Fetches every title from the server and decodes them; blockScreen is passed through to the
    /// request. The callback runs only on success, after Decode.
    /// </summary>
    public void GetLordTitles(Action<bool, object> callback = null, bool blockScreen = true)
    {
        MessageHub.inst.GetPortByAction("player:getLordTitles").SendRequest(null, (bool ret, object orgData) =>
        {
            if (ret)
            {
                Decode(orgData as Hashtable);
                if (callback != null)
                {
                    callback(ret, orgData);
                }
            }
        }, blockScreen);
    }

    public void ActivateLordTitle(long lordTitleId, Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData.Add("lord_title", lordTitleId);
        // Captured before the request, so the toast below reflects whether the title was already
        // worn when activation was requested.
        bool isActivated = IsAvatorActivated(lordTitleId);
        MessageHub.inst.GetPortByAction("player:activeLordTitle").SendRequest(postData, (bool ret, object orgData) =>
        {
            if (ret)
            {
                if (callback != null)
                {
                    callback(ret, orgData);
                }

                // The success toast shows only for a positive id that was not already worn, and
                // only after the callback has run.
                if (!isActivated && lordTitleId > 0)
                {
                    Dictionary<string, string> paras = new Dictionary<string, string>();
                    paras.Add("0", GetLordTitleName(lordTitleId));
                    string description = I2.Loc.ScriptLocalization.GetWithPara("toast_accolade_frame_activate_success", paras);
                    ToastManager.Instance.AddBasicToast(string.Empty, "toast_accolade_frame_activate_success_title", description);
                }
            }
        }, true);
    }

    /// <summary>
    /// Writes 1 only when no pref exists for the title, and 0 only when one exists. Once a key
    /// exists, a later status 1 never sets it back to 1. Other status values do nothing.
    /// </summary>
    public void SetUnlockedStatus(long lordTitleId, int status)
    {
        if (!PlayerPrefsEx.HasUidKey(LORD_TITLE_HAS_UNLOCKED_PREFIX + lordTitleId) && status == 1)
        {
            PlayerPrefsEx.SetIntByUid(LORD_TITLE_HAS_UNLOCKED_PREFIX + lordTitleId, 1);
        }
        else if (PlayerPrefsEx.HasUidKey(LORD_TITLE_HAS_UNLOCKED_PREFIX + lordTitleId) && status == 0)
        {
            PlayerPrefsEx.SetIntByUid(LORD_TITLE_HAS_UNLOCKED_PREFIX + lordTitleId, 0);
        }
    }

    /// <summary>
    /// Badge count: titles whose flag is 1, plus locked titles that have their item in the bag. A
    /// title can count in both, so 3 flagged titles and 2 usable items return 5 even if they
    /// overlap.
    /// </summary>
    public int GetUnlockedStatusCount()
    {
        int count = 0;
        int itemCount = 0;
        List<LordTitleMainInfo> infoList = ConfigManager.inst.DB_LordTitleMain.GetInfoList();
        if (infoList != null)
        {
            for (int i = 0; i < infoList.Count; i++)
            {
                if (PlayerPrefsEx.GetIntByUid(LORD_TITLE_HAS_UNLOCKED_PREFIX + infoList[i].internalId) == 1)
                {
                    count++;
                }

                if (IsAvatorLocked(infoList[i].internalId) && GetItemCountByAvator(infoList[i].internalId) > 0)
                {
                    itemCount++;
                }
            }
        }

        return count + itemCount;
    }

    /// <summary>
    /// True only for a stored flag of 1; a flag of 0 is not new.
    /// </summary>
    public bool IsAvatorNew(long lordTitleId)
    {
        if (PlayerPrefsEx.GetIntByUid(LORD_TITLE_HAS_UNLOCKED_PREFIX + lordTitleId) == 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Closes all popups first, then opens the screen for the title's link code: 1 achievements, 2
    /// the trial dialog, 3 the in-app store, 4 the dungeon shop. An unknown code or missing config
    /// only closes the popups.
    /// </summary>
    public void Skip2Link(long pickedLordTitleId)
    {
        UIManager.inst.CloseAllPopup();
        LordTitleMainInfo info = ConfigManager.inst.DB_LordTitleMain.Get(pickedLordTitleId);
        if (info != null)
        {
            switch (info.link)
            {
                case "1":
                {
                    UIManager.inst.OpenDlg("Achievement/AchievementDlg",
                                                              null,
                                                              true,
                                                              true,
                                                              true);
                    break;
                }
                case "2":
                {
                    GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("merlin_trials_stronghold_level_min");
                    // With no level config the trial opens unchecked. Otherwise the stronghold
                    // must reach ValueInt, or a toast shows the required level instead.
                    if ((config == null) || (config.ValueInt <= PlayerData.inst.CityData.mStronghold.mLevel))
                    {
                        UIManager.inst.OpenDlg("MerlinTrials/MelinTrialDlg",
                                               null,
                                               true,
                                               true,
                                               true);
                    }
                    else
                    {
                        Dictionary<string, string> paras = new Dictionary<string, string>();
                        paras.Add("0", config.ValueInt.ToString());
                        UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.GetWithPara("toast_trial_locked", paras),
                                                  null,
                                                  3f,
                                                  true);
                    }

                    break;
                }
                case "3":
                {
                    OperationTrace.TraceClickGetMoreButton("LordTitle/LordTitleDlg");
                    Utils.ShowIAPStore();
                    break;
                }
                case "4":
                {
                    var parameter = new DungeonAncientStoreDialog.Parameter
                    {
                        group = "dk_dungeon_shop",
                        currency = "item_dk_dungeon_coin"
                    };

                    UIManager.inst.OpenDlg("DragonKnight/DungeonAncientStoreDialog", parameter, true, true, true);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Lays the title's frame over a portrait texture as a reused child UITexture, then applies its
    /// effect. A null texture returns without drawing. An unknown title leaves both the icon path
    /// and the effect name empty.
    /// </summary>
    public void ApplyUserAvator(UITexture texture, long lordTitleId, int depthOffset = AVATOR_DEPTH_OFFSET)
	{
		UITexture avatarTexture = null;
        string avatarIconPath = string.Empty;
        string avatarEffect = string.Empty;

		LordTitleMainInfo info = ConfigManager.inst.DB_LordTitleMain.Get(lordTitleId);
        if (info != null)
        {
            avatarIconPath = info.AvatorIconPath;
            avatarEffect = info.AvatarIcon;
        }

        if (texture == null)
        {
            return;
        }

        Transform textureObject = texture.transform.FindChild(AVATOR_OBJECT_NAME);
        if (textureObject)
        {
            avatarTexture = textureObject.GetComponent<UITexture>();
        }

		// The frame is 65% larger on each side: a 100 by 100 portrait gets a 165 by 165 frame.
		// Size is set only when the child is created, so a reused frame keeps its first size.
		int offset = (int)(texture.height * 0.65f);
        if (avatarTexture == null)
		{
			avatarTexture = NGUITools.AddWidget<UITexture>(texture.gameObject);
			avatarTexture.gameObject.name = AVATOR_OBJECT_NAME;
            avatarTexture.height = texture.height + offset;
            avatarTexture.width = texture.width + offset;
		}

        if (avatarTexture)
		{
            // use the same params with original
			avatarTexture.depth = texture.depth + depthOffset;
			avatarTexture.pivot = texture.pivot;
			avatarTexture.enabled = true;
            // Loads the icon into the frame. The next line shifts it by offset times (pivotOffset
            // - 0.5): that is 0 for a centered pivot and -32.5 on each axis for a bottom-left
            // pivot with offset 65, which keeps the larger frame centered over the portrait.
            BuilderFactory.Instance.HandyBuild(avatarTexture, avatarIconPath);
            // reposition in pivot
            avatarTexture.transform.localPosition = new Vector3(offset * (avatarTexture.pivotOffset.x - 0.5f), offset * (avatarTexture.pivotOffset.y - 0.5f), 0);

            // An empty icon path hides the frame and drops its texture; the effect is still
            // applied afterwards.
            if (string.IsNullOrEmpty(avatarIconPath))
			{
				avatarTexture.enabled = false;
                avatarTexture.mainTexture = null;
            }

            ApplyUserAvatorEffect(avatarTexture, avatarEffect);
        }
	}

    /// <summary>
    /// Returns at once while the show_lord_title_effect switch is off. Otherwise it finds or
    /// creates the effect child and sets its sprite one depth above the frame, with the frame's
    /// size and pivot. It then loads the frames and frame rate for the named effect from
    /// LordTitleEffectCache.
    /// </summary>
    public void ApplyUserAvatorEffect(UITexture avator, string avatorEffectName)
    {
        if (!IsEffectAvailable)
        {
            return;
        }

        UI2DSpriteAnimation effect = null;
        UI2DSprite effectSprite = null;

        Transform textureObject = avator.transform.FindChild(AVATOR_EFFECT_NAME);
        if (textureObject)
        {
            effect = textureObject.GetComponent<UI2DSpriteAnimation>();
        }

        if (effect == null)
        {
            effect = NGUITools.AddChild<UI2DSpriteAnimation>(avator.gameObject);
            effect.gameObject.name = AVATOR_EFFECT_NAME;
        }

        if (effect)
        {
            if (avator == null || !avator.enabled || string.IsNullOrEmpty(avatorEffectName))
            {
                effect.Pause();
            }

            effectSprite = effect.gameObject.GetComponent<UI2DSprite>();
            if (effectSprite == null)
            {
                effectSprite = effect.gameObject.AddComponent<UI2DSprite>();
            }

            if (effectSprite != null)
            {
                effectSprite.depth = avator.depth + 1;
                effectSprite.pivot = avator.pivot;
                effectSprite.width = avator.width;
                effectSprite.height = avator.height;
            }

            effect.transform.localPosition = Vector3.zero;
            effect.enabled = true;

            effect.frames = LordTitleEffectCache.Instance.GetSpritesByName(avatorEffectName);
            effect.framesPerSecond = LordTitleEffectCache.Instance.GetFramePerSecondByName(avatorEffectName);
            effect.Play();

            if (effectSprite != null)
            {
                // if effect has valid spriteFrames, enable UI2dsprite
                effectSprite.enabled = effect.isPlaying && effect.frames != null && effect.frames.Length > 0;
            }
        }
    }

    public bool IsEffectAvailable
    {
        get
        {
            bool value = SwitchManager.Instance.GetSwitch("show_lord_title_effect");
            return value;
        }
    }

    /// <summary>
    /// Returns the title's board icon path, or the fallback sprite name "rectangle" for an unknown
    /// id.
    /// </summary>
    public string GetKingdomNameBackground(int lordTitleId)
    {
        var info = ConfigManager.inst.DB_LordTitleMain.Get(lordTitleId);
        if (info != null)
        {
            return info.BoardIconPath;
        }

        return "rectangle";
    }

	/// <summary>
	/// When lord_titles is a table, the dictionary is cleared and rebuilt from it, so titles
	/// missing from the reply are dropped. A reply without that table keeps the current entries.
	/// </summary>
	private void Decode(Hashtable data)
    {
        if (data == null)
        {
            return;
        }

        if (data.ContainsKey("lord_titles"))
        {
            Hashtable lordTitlesHashtable = data["lord_titles"] as Hashtable;
            if (lordTitlesHashtable != null)
            {
                _activatedAvatorDict.Clear();
                IEnumerator enumerator = lordTitlesHashtable.Keys.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    long lordTitleId = 0;
                    // A key that fails to parse stays 0 and is skipped below. A value that fails
                    // to parse is stored as 0, which IsAvatorLocked then looks up as a job id.
                    long.TryParse(enumerator.Current.ToString(), out lordTitleId);
                    long lordTitleTime = 0;
                    long.TryParse(lordTitlesHashtable[enumerator.Current.ToString()].ToString(), out lordTitleTime);
                    if (lordTitleId > 0)
                    {
                        _activatedAvatorDict.Add(lordTitleId, lordTitleTime);
                    }
                }
            }
        }

        if (OnLordTitleDataUpdate != null)
        {
            OnLordTitleDataUpdate();
        }
    }
}
