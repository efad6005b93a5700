/*
 * This dialog edits a wonder king's settings: the kingdom name, the flag and the city portrait.
 * OnShow asks the server for the wonder data and, on success, parses the selectable flags and
 * calls Setup, which builds the flag and city slots and marks the stored choices. A per-second
 * tick, subscribed in OnShow and removed in OnHide, calls CheckState to lock or open each option.
 * Each option has a 24-hour cooldown after its last change, and the tick shows the time left.
 * Every change goes through a confirm popup and a server request, and the selected slot moves only
 * when the reply reports success.
 */
using System.Collections;
using System.Collections.Generic;
using UI;
using DB;
using UnityEngine;
using I2.Loc;


public class WonderSettingDlg : Dialog
{
    /// <summary>
    /// State shared by Setup, the tick and the change callbacks. The three change flags start true,
    /// so CheckState treats each option as open until it finds a reason to lock it; a king whose
    /// cooldowns have passed leaves the widgets as laid out.
    /// </summary>
    public class Data
    {
        public string kingdomName;
        public DB.WonderData wonder;
        public bool isKing;

        /// <summary>
        /// flagIndex holds a flag's serverStoredId and cityIndex a 1-based city number; 0 means
        /// none is chosen.
        /// </summary>
        public int flagIndex;
        public int cityIndex;

        public bool changeNameFlag = true;
        public bool changeFlagFlag = true;
        public bool changeCityFlag = true;
    }

    [System.Serializable]
    protected class Panel
    {
        public Transform transKingPlace;
        public Transform kingContainer;
        public UITexture kingPortrait;
        public UILabel kingName;
        public UISprite kingNameChecker;

        public UILabel wonder_name;
        public WonderSettingExpandTool changeNameExpand;
        public UIInput input_changeName;
        public Transform changeNameTitle;
        public UILabel changeNameCD;
        public UIButton BT_ChangeName;

        public WonderSettingExpandTool changeFlagExpand;
        public Transform changeFlagTitle;
        public UILabel changeFlagCD;
        public Transform flagRoot;
        public WonderSettingFlagSlot orgFlagSlot;
        public List<WonderSettingFlagSlot> flags;

        public WonderSettingExpandTool changeCityExpand;
        public Transform changeCityTitle;
        public UILabel changeCityCD;
        public Transform cityRoot;
        public WonderSettingCitySlot orgCitySlot;
        public List<WonderSettingCitySlot> citys;

        /// <summary>
        /// Returns null when no slot has that ID.
        /// </summary>
        public WonderSettingFlagSlot GetWonderSettingFlagSlotByFlagId(int serverStoredId)
        {
            return flags.Find((WonderSettingFlagSlot p) =>
            {
                return p.serverStoredId == serverStoredId;
            });
        }
    }

    public class Parameter : Dialog.DialogParameter
    {
        public long kingdomId;
    }

    [SerializeField]
    private Panel panel;

    private Data data = new Data();

    /// <summary>
    /// The last accepted name text, written back into the input when an edit is rejected.
    /// </summary>
    protected string m_previousName = string.Empty;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;
        if(param != null)
        {
            System.Collections.Hashtable postData = Utils.Hash(
                    "kingdom_id", param.kingdomId
                );
            // Setup runs only when the request succeeds; on failure the dialog is left without
            // slots.
            RequestManager.inst.SendRequest("wonder:loadWonderData", postData, (bool result, object orgSrc) =>
            {
                if(result)
                {
                    WonderFlagManager.Instance.Parse(orgSrc);
                    Setup(param.kingdomId);
                }
            }, true);
        }
        // Subscribed even when no parameter was passed; OnSecond returns early until Setup has
        // stored a wonder.
        Oscillator.Instance.secondEvent += OnSecond;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    public void Setup(long kingdomId)
    {
        // Clearing the cached name means an edit rejected before any name was accepted falls back
        // to empty text.
        m_previousName = string.Empty;
        WonderData wonder = DBManager.inst.DB_Wonder.Get(kingdomId);
        // set flag / city icon
        List<WorldFlagInfo> allWorldFlagInfo = ConfigManager.inst.DB_WorldFlag.GetAllWorldFlagInfo();
        SetupFlag(allWorldFlagInfo);
        // The city count comes from the world_map_wonder_max config value, with 1 city when that
        // entry is missing.
        var configInfo = ConfigManager.inst.DB_GameConfig.GetData("world_map_wonder_max");
        if(configInfo != null)
        {
            SetupCity(configInfo.ValueInt);
        }
        else
        {
            SetupCity(1);
        }
        // The checker starts as a red cross with the button off, until OnNameChanged accepts a new
        // name.
        panel.kingNameChecker.spriteName = "red_cross";
        panel.BT_ChangeName.isEnabled = false;
        // The title shows the kingdom ID after a hash sign, for example #42 for kingdom 42.
        panel.wonder_name.text = string.Format("#{0}", kingdomId);
        if (wonder != null)
        {           
            data.wonder = wonder;
            panel.input_changeName.value = string.IsNullOrEmpty(wonder.Name) ? string.Empty : wonder.Name;
            // A FLAG of 0 means no stored flag, so the current tick is left alone. Otherwise the
            // previously ticked slot is cleared before the stored flag is ticked.
            if (wonder.FLAG != 0)
            {
                if (data.flagIndex != 0)
                {
                    WonderSettingFlagSlot oldFlag = panel.GetWonderSettingFlagSlotByFlagId(data.flagIndex);
                    if(oldFlag)
                    {
                        oldFlag.Selected(false);
                    }
                }
                data.flagIndex = (int)wonder.FLAG;
                WonderSettingFlagSlot currentFlag = panel.GetWonderSettingFlagSlotByFlagId(data.flagIndex);
                if(currentFlag)
                {
                    currentFlag.Selected(true);
                }
            }
            if(wonder.PORTRAIT != 0)
            {
                if (data.cityIndex != 0)
                {
                    // cityIndex is 1-based, so city 3 is panel.citys[2].
                    panel.citys[data.cityIndex - 1].Selected(false);
                }
                data.cityIndex = (int)wonder.PORTRAIT;
                // The range check keeps a stored portrait above the slot count from indexing past
                // the list, but that value is still kept in cityIndex.
                if(data.cityIndex > 0 && data.cityIndex <= panel.citys.Count)
                {
                    panel.citys[data.cityIndex - 1].Selected(true);
                }
            }
            // A KING_UID of 0 means there is no king, so the king panel hides. The transfer button
            // then shows only to the creator of the alliance that holds the wonder, and only while
            // the wonder's state is "protected".
            if(wonder.KING_UID == 0)
            {
                panel.kingContainer.gameObject.SetActive(false);
                // transfer king
                if (wonder.KING_ALLIANCE_ID == PlayerData.inst.allianceId
                   && PlayerData.inst.allianceData.creatorId == PlayerData.inst.uid && wonder.State == "protected")
                {
                    panel.transKingPlace.gameObject.SetActive(true);
                }
                else
                {
                    panel.transKingPlace.gameObject.SetActive(false);
                }     
            }
            else
            {
                panel.transKingPlace.gameObject.SetActive(false);
                panel.kingContainer.gameObject.SetActive(true);
                DB.UserData userData = DBManager.inst.DB_User.Get(wonder.KING_UID);
                if (userData != null)
                {
                    CustomIconLoader.Instance.requestCustomIcon(panel.kingPortrait, userData.PortraitIconPath, userData.Icon);
                    LordTitlePayload.Instance.ApplyUserAvator(panel.kingPortrait, userData.LordTitle, 2);
                    panel.kingName.text = data.kingdomName = userData.userName;
                    // Runs one tick at once so the cooldown labels are filled without waiting a
                    // second; this happens only when the king's user data is found.
                    OnSecond(NetServerTime.inst.ServerTimestamp);
                }
            }
        }
    }

    public void OnSecond(int second)
    {
        // Nothing is done until Setup has found a wonder.
        if(data.wonder == null)
        {
            return;
        }
        CheckState(second);
        if(data.isKing)
        {
            if (!data.changeNameFlag)
            {
                // Time left is the last change plus 86400 seconds (24 hours) minus now: a change
                // at 1000 read at 50000 shows 37400 seconds.
                panel.changeNameCD.text = Utils.FormatTime1(data.wonder.LAST_CHANGE_NAME_TIME + 86400 - second);
            }
            if (!data.changeFlagFlag)
            {
                panel.changeFlagCD.text = Utils.FormatTime1(data.wonder.LAST_CHANGE_FLAG_TIME + 86400 - second);
            }
            if (!data.changeCityFlag)
            {
                panel.changeCityCD.text = Utils.FormatTime1(data.wonder.LAST_CHANGE_PORTRAIT_TIME + 86400 - second);
            }
        }
    }

    /// <summary>
    /// Each flag is flipped only on a change of state, so the widgets are touched once per
    /// transition and not every second. A non-king gets all three options locked and their cooldown
    /// labels hidden. A king gets each option opened once 86400 seconds have passed since that
    /// option's last change.
    /// </summary>
    public void CheckState(int second)
    {
        DB.UserData userData = DBManager.inst.DB_User.Get(data.wonder.KING_UID);
        if(userData != null)
        {
            // When the king's user data is missing, isKing keeps its last value, which starts
            // false.
            data.isKing = userData.uid == PlayerData.inst.uid;
        }
        if (!data.isKing)
        {
            if (data.changeNameFlag)
            {
                data.changeNameFlag = false;
                panel.changeNameTitle.gameObject.SetActive(false);
                panel.changeNameCD.gameObject.SetActive(false);
                panel.BT_ChangeName.isEnabled = false;
                panel.input_changeName.enabled = false;
            }
            if(data.changeFlagFlag)
            {
                data.changeFlagFlag = false;
                panel.changeFlagTitle.gameObject.SetActive(false);
                panel.changeFlagCD.gameObject.SetActive(false);
                for (int i = 0; i < panel.flags.Count; ++i)
                {
                    panel.flags[i].SetEnable(false);
                }
            }
            if(data.changeCityFlag)
            {
                data.changeCityFlag = false;
                panel.changeCityTitle.gameObject.SetActive(false);
                panel.changeCityCD.gameObject.SetActive(false);
                for (int i = 0; i < panel.citys.Count; ++i)
                {
                    panel.citys[i].SetEnable(false);
                }
            }
        }
        else
        {
            // With LAST_CHANGE_NAME_TIME at 1000, the name opens at second 87400 and is still
            // locked at 87399.
            if (second >= data.wonder.LAST_CHANGE_NAME_TIME + 86400)
            {
                if (!data.changeNameFlag)
                {
                    data.changeNameFlag = true;
                    panel.changeNameTitle.gameObject.SetActive(false);
                    panel.changeNameCD.gameObject.SetActive(false);
                    // Opening the name does not turn the button on; OnNameChanged does that once a
                    // valid new name is typed.
                    panel.input_changeName.enabled = true;
                }
            }
            else
            {
                if (data.changeNameFlag)
                {
                    data.changeNameFlag = false;
                    panel.changeNameTitle.gameObject.SetActive(true);
                    panel.changeNameCD.gameObject.SetActive(true);
                    panel.BT_ChangeName.isEnabled = false;
                    panel.input_changeName.enabled = false;
                }
            }

            if (second >= data.wonder.LAST_CHANGE_FLAG_TIME + 86400)
            {
                if (!data.changeFlagFlag)
                {
                    data.changeFlagFlag = true;
                    panel.changeFlagTitle.gameObject.SetActive(false);
                    panel.changeFlagCD.gameObject.SetActive(false);
                    for (int i = 0; i < panel.flags.Count; ++i)
                    {
                        panel.flags[i].SetEnable(true);
                    }
                }
            }
            else
            {
                if (data.changeFlagFlag)
                {
                    data.changeFlagFlag = false;
                    panel.changeFlagTitle.gameObject.SetActive(true);
                    panel.changeFlagCD.gameObject.SetActive(true);
                    for (int i = 0; i < panel.flags.Count; ++i)
                    {
                        panel.flags[i].SetEnable(false);
                    }
                }
            }
            if (second >= data.wonder.LAST_CHANGE_PORTRAIT_TIME + 86400)
            {
                if (!data.changeCityFlag)
                {
                    data.changeCityFlag = true;
                    panel.changeCityTitle.gameObject.SetActive(false);
                    panel.changeCityCD.gameObject.SetActive(false);
                    for (int i = 0; i < panel.citys.Count; ++i)
                    {
                        panel.citys[i].SetEnable(true);
                    }
                }
            }
            else
            {
                if (data.changeCityFlag)
                {
                    data.changeCityFlag = false;
                    panel.changeCityTitle.gameObject.SetActive(true);
                    panel.changeCityCD.gameObject.SetActive(true);
                    for (int i = 0; i < panel.citys.Count; ++i)
                    {
                        panel.citys[i].SetEnable(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs on each edit of the name input and checks the text as it is typed.
    /// </summary>
    public void OnNameChanged()
    {
        if (data.changeNameFlag == false)
        {
            // While the name is locked, any edit is undone by restoring the last accepted text.
            panel.input_changeName.value = m_previousName;
            return;
        }

        string input_name = panel.input_changeName.value;
        // Square brackets become full-width brackets and newlines are removed before the length
        // checks.
        input_name = input_name.Replace("[", "【");
        input_name = input_name.Replace("]", "】");
        input_name = input_name.Replace("\n", string.Empty);

        // utf-8格式
        byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(input_name);
        // The limit is 20 UTF-8 bytes, not 20 characters. Twenty ASCII letters fit, but 7
        // characters of 3 bytes each (21 bytes) revert to the last accepted name.
        if (utf8Bytes.Length > 20)
        {
            input_name = m_previousName;
        }
        // Length here counts UTF-16 chars. Fewer than 3 chars, or a name equal to the current
        // wonder name, shows a red cross and turns the button off.
        if (input_name.Length < 3)
        {
            panel.kingNameChecker.spriteName = "red_cross";
            panel.BT_ChangeName.isEnabled = false;
        }
        else if (input_name == data.wonder.Name)
        {
            panel.kingNameChecker.spriteName = "red_cross";
            panel.BT_ChangeName.isEnabled = false;
        }
        else
        {
            panel.kingNameChecker.spriteName = "green_tick";
            panel.BT_ChangeName.isEnabled = true;
        }
        // The cleaned text is written back into the input, so the user sees the replaced brackets.
        m_previousName = input_name;
        panel.input_changeName.value = input_name;
    }

    public void TransKing()
    {
        AllianceOtherMemberDialog.Parameter parameter = new AllianceOtherMemberDialog.Parameter();
        parameter.allianceData = PlayerData.inst.allianceData;
        parameter.nominate = true;
        UIManager.inst.OpenDlg("Alliance/AllianceOtherMemberDialog",
                               parameter,
                               true, true, true);
    }

    public void SetName()
    {
        // Stops when the illegal-word check reports a match.
        if (IllegalWordsUtils.WarningIllegalWords(panel.input_changeName.value))
        {
            return;
        }

        UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter
        {
            title = ScriptLocalization.Get(Utils.XLAT("id_uppercase_confirm"), true),
            description = ScriptLocalization.Get(Utils.XLAT("throne_king_settings_change_confirm"), true),
            leftButtonClickEvent = null,
            rightButtonClickEvent = () =>
            {
                // change name
                System.Collections.Hashtable postData = new System.Collections.Hashtable();
                // The name sent is read when the confirm button is pressed, not when SetName was
                // called.
                postData.Add("kingdom_name", panel.input_changeName.value);

                // On success only a toast is shown; neither data.wonder nor the title label is
                // changed here.
                RequestManager.inst.SendRequest("wonder:changeKingdomName", postData, (bool result, object data) =>
                {
                    if (result)
                    {
                        UIManager.inst.toast.Show(Utils.XLAT("toast_throne_name_change_success"), null, 3f, false);
                    }
                }, true);
            }
        });
    }

    /// <summary>
    /// Bound to each flag slot's click, so flagIndex is that slot's serverStoredId.
    /// </summary>
    public void SetFlag(int flagIndex)
    {
        UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter
        {
            title = ScriptLocalization.Get(Utils.XLAT("id_uppercase_confirm"), true),
            description = ScriptLocalization.Get(Utils.XLAT("throne_king_settings_change_confirm"), true),
            leftButtonClickEvent = null,
            rightButtonClickEvent = () =>
            {
                // change flag
                System.Collections.Hashtable postData = new System.Collections.Hashtable();
                postData.Add("flag", flagIndex);
                RequestManager.inst.SendRequest("wonder:changeKingdomFlag", postData, (bool result, object orgSrc) =>
                {
                    if (result)
                    {
                        // The selection moves only after the server accepts: the old tick is
                        // cleared, then the new flag is ticked.
                        if (data.flagIndex != 0)
                        {
                            WonderSettingFlagSlot oldFlag = panel.GetWonderSettingFlagSlotByFlagId(data.flagIndex);
                            if (oldFlag)
                            {
                                oldFlag.Selected(false);
                            }
                        }
                        data.flagIndex = flagIndex;
                        if(data.flagIndex != 0)
                        {
                            WonderSettingFlagSlot currentFlag = panel.GetWonderSettingFlagSlotByFlagId(data.flagIndex);
                            if (currentFlag)
                            {
                                currentFlag.Selected(true);
                            }
                        }
                        UIManager.inst.toast.Show(Utils.XLAT("toast_throne_flag_change_success"), null, 3f, false);
                    }
                }, true);
            }
        });
    }

    public void SetCity(int cityIndex)
    {
        // Numbers outside 1 to Count are rejected before any popup, so the 1-based index used in
        // the callback stays inside the list.
        if (cityIndex < 1 || cityIndex > panel.citys.Count)
        {
            return;
        }
        UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter
        {
            title = ScriptLocalization.Get("id_uppercase_confirm", true),
            description = ScriptLocalization.Get("throne_king_settings_change_confirm", true),
            leftButtonClickEvent = null,
            rightButtonClickEvent = () =>
            {
                // change city
                System.Collections.Hashtable postData = new System.Collections.Hashtable();
                postData.Add("portrait", cityIndex);
                RequestManager.inst.SendRequest("wonder:changeKingdomPortrait", postData, (bool result, object orgSrc) =>
                {

                    if (result)
                    {
                        if (data.cityIndex != 0)
                        {
                            panel.citys[data.cityIndex - 1].Selected(false);
                        }
                        data.cityIndex = cityIndex;
                        panel.citys[data.cityIndex - 1].Selected(true);
                        UIManager.inst.toast.Show(Utils.XLAT("toast_throne_castle_change_success"), null, 3f, false);
                    }
                }, true);
            }
        });
    }

    /// <summary>
    /// Only flags that WonderFlagManager reports as selectable get a slot. slotIndex counts the
    /// slots placed, so skipped flags leave no gaps in the grid.
    /// </summary>
    public void SetupFlag(List<WorldFlagInfo> allWorldFlagInfo)
    {
        int slotIndex = 0;
        for (int i = 0; i < allWorldFlagInfo.Count; i++)
        {
            WorldFlagInfo wf = allWorldFlagInfo[i];
            if (!WonderFlagManager.Instance.ContainsSelectFlag(wf.ServerStoredId))
            {
                continue;
            }
            GameObject clone = NGUITools.AddChild(panel.flagRoot.gameObject, panel.orgFlagSlot.gameObject);
            clone.SetActive(true);
            // Slots go six per row, 340 apart across and 230 down. Index 7 is column 1, row 1, at
            // (340, -230).
            clone.transform.localPosition = new Vector3(slotIndex % 6 * 340, -(slotIndex / 6) * 230, 0f);
            WonderSettingFlagSlot flag = clone.GetComponent<WonderSettingFlagSlot>();
            // A click opens the SetFlag confirm with this slot's ID.
            flag.onButtonClick += SetFlag;
            flag.Selected(false);
            flag.Setup(wf.ServerStoredId, wf.SpriteName);
            panel.flags.Add(flag);
            slotIndex++;
        }
        // The height is 319 plus 230 for each extra row, counted from the full flag list. For 13
        // flags, 12/6 gives 2 extra rows, so 319+460=779.
        panel.changeFlagExpand.SetDetailHeight(319 + ((allWorldFlagInfo.Count - 1) / 6) * 230);
    }

    public void SetupCity(int count)
    {
        int slotIndex = 0;
        for (int i = 0; i < count; ++i)
        {
            GameObject clone = NGUITools.AddChild(panel.cityRoot.gameObject, panel.orgCitySlot.gameObject);
            clone.SetActive(true);
            // Slots go four per row, 520 apart across and 400 down, so index 5 is at (520, -400).
            clone.transform.localPosition = new Vector3((slotIndex % 4) * 520, (-(slotIndex / 4) * 400), 0f);
            WonderSettingCitySlot city = clone.GetComponent<WonderSettingCitySlot>();
            city.onButtonClick += SetCity;
            city.Selected(false);
            // Cities are numbered from 1, matching cityIndex, and the texture name ends in that
            // number.
            city.Setup(i + 1, "Texture/WorldMap/worldmap_stronghold_" + (i + 1).ToString());
            panel.citys.Add(city);
            ++slotIndex;
        }
        // The height is 459 plus 400 for each extra row. For 9 cities, 8/4 gives 2 extra rows, so
        // 459+800=1259.
        panel.changeCityExpand.SetDetailHeight(459 + ((count - 1) / 4) * 400);
    }
}
