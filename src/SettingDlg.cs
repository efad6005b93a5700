/*
 * Drives the settings dialog. It shows a menu of buttons that either switch this dialog between
 * content tabs or open other popups and dialogs, plus toggles that read and write audio, display
 * and gameplay flags. OnShow loads icons, syncs the toggles from SettingManager and player data,
 * shows the menu tab, and builds one toggle per language and per translator locale; OnClose
 * releases the icons and destroys those toggles. SelectedIndex is the single entry point for tab
 * changes and calls ChangeView, which hides every tab and then shows one. OnOpen subscribes
 * Process to a per-second event that OnClose removes, so the two must stay paired.
 */
#region Namaspaces
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using I2.Loc;
using UI;
#endregion

#region BI DataFormat

public class SettingDlg : Dialog
{
	#region Structure
	//===============================
	// Internal use
	public class BIStep
	{
		/// <summary>
		/// Defaults to "loading_step"; OnViewRecommand overwrites it with "level" before sending.
		/// </summary>
		public string key = "loading_step";
		public string value;
	}
	
	public class BIDataFormat
	{
		/// <summary>
		/// Serialized whole by Utils.Object2Json for BI events; OnViewMoreGame sends all three
		/// slots unset, while OnViewRecommand fills only d_c1.
		/// </summary>
		public BIStep d_c1, d_c2, d_c3;
	}
	#endregion

	/// <summary>
	/// Copied from Parameter in OnShow; it keeps its previous value when the dialog is shown
	/// without a Parameter.
	/// </summary>
	private bool _iOSExchangeSwitch = false;
	
	#region Style Members
	/// <summary>
	/// For musicOff, sfxOff, environmentOff and daltonOff, a checked toggle means the feature is
	/// on, so they are the inverse of the SettingManager "Off" flags; prioritySelectionOff maps
	/// directly to IsPrioritySelectionOff.
	/// </summary>
	public UIToggle musicOff;
	public UIToggle sfxOff;
	public UIToggle environmentOff;
	public UIToggle equipmentOn;
	public UIToggle daltonOff;
	public UIToggle prioritySelectionOff;
	public GameObject tabSettingContent;
	public GameObject tabAccountContent;
	public GameObject tabSettingMenuContent;
	public GameObject tabContactUsContent;
	public GameObject tabLanguageContent;
	public UIButton backBt;
	
	public UITexture settingIcon;
	public UITexture accountIcon;
	public UITexture helpIcon;
	public UITexture strategyIcon;
	public UITexture moreGameIcon;
	public UITexture newsIcon;
	public UITexture notificationIcon;
	public UITexture languageIcon;
	public UITexture giftExchangeIcon;
	public UITexture termsOfServiceIcon;
	public UITexture privacyIcon;
	public UITexture restoreIcon;
	public UITexture logoutIcon;
	public UITexture verficationIcon;
	public UITexture helpShiftIcon;
	public UITexture recommandIcon;
	
	public UIScrollView scrollView;
	public UIGrid buttonsGrid;
	public GameObject moreGameBt;
	public GameObject recommandBt;
	public GameObject verificationBt;
	public GameObject helpShiftBt;
	public GameObject languageTemplate;
	public UIGrid languageGrid;
	public GameObject translatorTemplate;
	public UIGrid translatorGrid;
	public UITable languageTable;
	public UIScrollView languageScrollView;
	public UILabel time;
	#endregion

	/// <summary>
	/// Hold one toggle per cloned language or translator row, in the order of
	/// Language.Instance.Localization and Translator; list positions are the indexes used by the
	/// lookups and by _languageIndex and _translatorIndex.
	/// </summary>
	List<UIToggle> languageToggles = new List<UIToggle>();
	List<UIToggle> translatorToggles = new List<UIToggle>();
	/// <summary>
	/// -1 means no tab yet, so the first SelectedIndex = 2 in OnShow differs and runs ChangeView.
	/// _languageIndex and _translatorIndex hold the committed choice, which can differ from the
	/// checked toggle while a confirmation is open.
	/// </summary>
	int _selectedIndex = -1;
	int _languageIndex = -1;
	int _translatorIndex = -1;
	
	public int SelectedIndex {
		get { return _selectedIndex; }
		set {
			// Only a new value below 5 is stored; an equal value skips ChangeView and values 5 and
			// up are ignored. Negative values pass the check and reach ChangeView's default
			// branch, which leaves every tab hidden.
			if (_selectedIndex != value && value < 5) {
				_selectedIndex = value;
				ChangeView();
			}
		}
	}

	#region Ops Override

	#region View Control
	/// <summary>
	/// Each icon texture is loaded by path under Texture/SettingsIcons/, and several share one
	/// asset; RealseIcon releases the same sixteen textures from OnClose.
	/// </summary>
	private void LoadIcon()
	{
		string folder = "Texture/SettingsIcons/";
		BuilderFactory.Instance.Build(settingIcon, folder + "icon_settings");
		BuilderFactory.Instance.Build(helpIcon, folder + "icon_game_help");
		BuilderFactory.Instance.Build(strategyIcon, folder + "icon_game_help");
		BuilderFactory.Instance.Build(moreGameIcon, folder + "icon_more_games");
		BuilderFactory.Instance.Build(newsIcon, folder + "icon_community");
		BuilderFactory.Instance.Build(accountIcon, folder + "icon_account");
		BuilderFactory.Instance.Build(notificationIcon, folder + "icon_notification");
		BuilderFactory.Instance.Build(languageIcon, folder + "icon_language");
		BuilderFactory.Instance.Build(giftExchangeIcon, folder + "icon_gift_exchange");
		BuilderFactory.Instance.Build(termsOfServiceIcon, folder + "icon_terms_of_service");
		BuilderFactory.Instance.Build(privacyIcon, folder + "icon_privacy_policy");
		BuilderFactory.Instance.Build(restoreIcon, folder + "icon_privacy_policy");
		BuilderFactory.Instance.Build(logoutIcon, folder + "icon_quit_account");
		BuilderFactory.Instance.Build(verficationIcon, folder + "icon_real_name");
		BuilderFactory.Instance.Build(helpShiftIcon, folder + "icon_game_help");
		BuilderFactory.Instance.Build(recommandIcon, folder + "icon_evaluation");
	}
	
	//恢复购买调用
	public void OnRestoreBtPress()
	{
		// Skipped in the editor; on a device it asks the payment SDK to replay completed in-app
		// purchase transactions.
		if (Application.isEditor)
			return;
		Funplus.FunplusPayment.Instance.RestoreIAPCompletedTransactions();
	}
		
	private void RealseIcon()
	{
		BuilderFactory.Instance.Release(settingIcon);
		BuilderFactory.Instance.Release(helpIcon);
		BuilderFactory.Instance.Release(strategyIcon);
		BuilderFactory.Instance.Release(moreGameIcon);
		BuilderFactory.Instance.Release(newsIcon);
		BuilderFactory.Instance.Release(accountIcon);
		BuilderFactory.Instance.Release(notificationIcon);
		BuilderFactory.Instance.Release(languageIcon);
		BuilderFactory.Instance.Release(giftExchangeIcon);
		BuilderFactory.Instance.Release(termsOfServiceIcon);
		BuilderFactory.Instance.Release(privacyIcon);
		BuilderFactory.Instance.Release(restoreIcon);
		BuilderFactory.Instance.Release(logoutIcon);
		BuilderFactory.Instance.Release(verficationIcon);
		BuilderFactory.Instance.Release(helpShiftIcon);
		BuilderFactory.Instance.Release(recommandIcon);
	}
	
	/// <summary>
	/// Resets to a known state first: every tab, the local back button and the two optional menu
	/// buttons are hidden and the shared panel back button is shown, so each case only turns on
	/// what it needs. Tabs 0, 3 and 4 swap the panel back button for the local backBt.
	/// </summary>
	void ChangeView()
	{
		NGUITools.SetActive(tabSettingContent, false);
		NGUITools.SetActive(tabAccountContent, false);
		NGUITools.SetActive(tabSettingMenuContent, false);
		NGUITools.SetActive(tabContactUsContent, false);
		NGUITools.SetActive(backBt.gameObject, false);
		NGUITools.SetActive(tabLanguageContent, false);
		NGUITools.SetActive(verificationBt.gameObject, false);
		NGUITools.SetActive(helpShiftBt.gameObject, false);
		
		NGUITools.SetActive(uiManagerPanel.BT_Back.gameObject, true);

		switch (_selectedIndex)
		{
		case 0:
			NGUITools.SetActive(tabSettingContent, true);
			NGUITools.SetActive(backBt.gameObject, true);
			NGUITools.SetActive(uiManagerPanel.BT_Back.gameObject, false);
			// The scroll reset is deferred by a tiny delay instead of running in the same call
			// that activates the content.
			Utils.ExecuteInSecs(0.001f, ()=>{
				scrollView.ResetPosition ();
			});
			break;

		case 1:
		{
			// Index 1 shows no local tab; it only opens the account user center.
			Funplus.FunplusAccount.Instance.ShowUserCenter();
		}
			break;

		case 2:
			NGUITools.SetActive(tabSettingMenuContent, true);
			// The help and verification buttons are re-evaluated each time the menu tab is shown;
			// verification appears only for unverified accounts outside the TorlaZo package.
			NGUITools.SetActive(helpShiftBt.gameObject, AccountManager.Instance.CanShowHelpShift());
			NGUITools.SetActive(verificationBt.gameObject, !AccountManager.Instance.IsVerification() && !CustomDefine.IsTorlaZoPackage());
			// Server switches gate both optional buttons: recommend also needs
			// ShouleShowRecommendFeature, and more games needs a non-TorlaZo package; a switch
			// that is off hides its button outright.
			if (SwitchManager.Instance.GetSwitch("show_review_game"))
			{
				NGUITools.SetActive(recommandBt.gameObject, ShouleShowRecommendFeature);
			}
			else
			{
				NGUITools.SetActive(recommandBt.gameObject, false);
			}

			if (SwitchManager.Instance.GetSwitch("show_more_game"))
			{
				NGUITools.SetActive(moreGameBt.gameObject, !CustomDefine.IsTorlaZoPackage());
			}
			else
			{
				NGUITools.SetActive(moreGameBt.gameObject, false);
			}
			break;

		case 3:
			NGUITools.SetActive(tabContactUsContent, true);
			NGUITools.SetActive(backBt.gameObject, true);
			NGUITools.SetActive(uiManagerPanel.BT_Back.gameObject, false);
			break;

		case 4:
			NGUITools.SetActive(tabLanguageContent, true);
			NGUITools.SetActive(backBt.gameObject, true);
			NGUITools.SetActive(uiManagerPanel.BT_Back.gameObject, false);
			// Both grids are repositioned because their rows may have been created while this tab
			// was inactive.
			languageGrid.Reposition();
			translatorGrid.Reposition();
			Utils.ExecuteInSecs(0.001f, ()=>{
				languageScrollView.ResetPosition ();
			});
			break;

		default:
			break;
		}
	}
	#endregion

	#region UI Controller
	
	public override void OnShow( UIControler.UIParameter orgParam )
	{
		base.OnShow (orgParam);

		// The parameter is optional and is read only when it is a SettingDlg.Parameter.
		var param = orgParam as Parameter;
		if (param != null)
		{
			_iOSExchangeSwitch = param.iOSExchangeSwitch;
		}

		UpdateUI ();
		LoadIcon ();
		SelectedIndex = 2;

		UpdateLanguages ();
		// The player's saved language picks the initial toggle, falling back to the "en" row when
		// the locale is not in the list. _languageIndex is set before the toggle, so the
		// OnToggleChanged this may fire finds equal indexes and opens no confirmation.
		_languageIndex = GetLanguageIndexByLocale (PlayerData.inst.userData.language);
		_languageIndex = _languageIndex < 0 ? GetLanguageIndexByLocale ("en") : _languageIndex;
		languageToggles [_languageIndex].Set (true);

		UpdateTranslators ();
		// The translator locale comes from the PlayerPrefs key written by OnTranslatorChanged,
		// with the same "en" fallback.
		_translatorIndex = GetTranslatorIndexByLocale (PlayerPrefs.GetString ("Translator Locale"));
		_translatorIndex = _translatorIndex < 0 ? GetTranslatorIndexByLocale ("en") : _translatorIndex;
		translatorToggles [_translatorIndex].Set (true);

		languageTable.Reposition ();
		languageScrollView.ResetPosition ();

		UpdateGiftExchange();
	}
	
	public override void OnClose( UIControler.UIParameter orgParam )
	{
		base.OnClose (orgParam);
		
		// Releases what OnShow created: icon textures and the cloned language and translator rows.
		// The Process handler is removed only when Oscillator.IsAvailable is true.
		RealseIcon ();

		ClearLanguages ();
		ClearTranslators ();

		if (Oscillator.IsAvailable) {
			Oscillator.Instance.secondEvent -= Process;
		}
	}

	private void UpdateGiftExchange()
	{
	}

	/// <summary>
	/// Clears earlier rows first so that repeated shows do not duplicate entries, then clones
	/// languageTemplate once per locale. localScale is reset because assigning transform.parent
	/// keeps world scale, which would otherwise leave the clone scaled relative to the grid.
	/// </summary>
	void UpdateLanguages() {
		ClearLanguages ();
		var locales = Language.Instance.Localization;
		for (int i = 0; i < locales.Count; ++i) {
			GameObject go = GameObject.Instantiate (languageTemplate);
			go.SetActive (true);
			go.transform.parent = languageGrid.transform;
			go.transform.localScale = Vector3.one;
			AllianceLanguageRenderer renderer = go.GetComponent<AllianceLanguageRenderer> ();
			renderer.Set (locales [i]);

			UIToggle toggle = go.GetComponent<UIToggle> ();
			languageToggles.Add(toggle);
		}
		languageGrid.Reposition ();
	}

	void ClearLanguages() {
		foreach (var item in languageToggles) {
			// Rows are hidden and detached before Destroy because Unity destroys objects only at
			// the end of the frame; detaching keeps them out of a grid Reposition that runs in the
			// same frame.
			item.gameObject.SetActive (false);
			item.transform.parent = null;

			GameObject.Destroy (item.gameObject);
		}
		languageToggles.Clear ();
	}

	/// <summary>
	/// Set by Unity's OnDestroy so that a pending secondEvent tick does not write to the time label
	/// of a destroyed dialog.
	/// </summary>
	bool isDestroy = false;
	void OnDestroy(){
		isDestroy = true;
	}

	public override void OnOpen( UIControler.UIParameter orgParam ) {
		base.OnOpen (orgParam);

		// Subscribed on open and removed in OnClose; each OnOpen without a matching OnClose adds
		// another handler.
		Oscillator.Instance.secondEvent += Process;
	}

	void Process(int timestemp) {
		if (isDestroy) {
			return;
		}
		// Ignores the timestamp argument and formats the current UTC time as year-month-day
		// hour:minute:second, each field padded to at least two digits. The format indexes reorder
		// the arguments so that {4} (year) comes first and {5} (seconds) comes last, and the
		// localized label is appended after a space.
		var label = ScriptLocalization.Get ("setting_system_time", true);
		var str = string.Format ("{4}-{0}-{1} {2}:{3}:{5}",
			DateTime.UtcNow.Month.ToString ("00"),
			DateTime.UtcNow.Day.ToString ("00"),
			DateTime.UtcNow.Hour.ToString ("00"),
			DateTime.UtcNow.Minute.ToString ("00"),
			DateTime.UtcNow.Year.ToString ("00"),
			DateTime.UtcNow.Second.ToString ("00"));
		time.text = str + " " + label;
	}

	/// <summary>
	/// Mirrors UpdateLanguages for Language.Instance.Translator, filling translatorGrid and
	/// translatorToggles.
	/// </summary>
	void UpdateTranslators() {
		ClearTranslators ();
		var trs = Language.Instance.Translator;
		for (int i = 0; i < trs.Count; ++i) {
			GameObject go = GameObject.Instantiate (translatorTemplate);
			go.SetActive (true);
			go.transform.parent = translatorGrid.transform;
			go.transform.localScale = Vector3.one;
			AllianceLanguageRenderer renderer = go.GetComponent<AllianceLanguageRenderer> ();
			renderer.Set (trs [i]);

			UIToggle toggle = go.GetComponent<UIToggle> ();
			translatorToggles.Add(toggle);
		}
		translatorGrid.Reposition ();
	}

	void ClearTranslators() {
		foreach (var item in translatorToggles) {
			item.gameObject.SetActive (false);
			item.transform.parent = null;

			GameObject.Destroy (item.gameObject);
		}
		translatorToggles.Clear ();
	}

	/// <summary>
	/// Linear search by m_Locale over the cloned rows; returns the list position, or -1 when no row
	/// matches or the list is empty.
	/// </summary>
	int GetLanguageIndexByLocale(string locale) {
		for (int i = 0; i < languageToggles.Count; ++i) {
			AllianceLanguageRenderer item = languageToggles [i].GetComponent<AllianceLanguageRenderer> ();
			if (item.m_Locale == locale) {
				return i;
			}
		}
		return -1;
	}

	int GetTranslatorIndexByLocale(string locale) {
		for (int i = 0; i < translatorToggles.Count; ++i) {
			AllianceLanguageRenderer item = translatorToggles [i].GetComponent<AllianceLanguageRenderer> ();
			if(item.m_Locale == locale) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns the first checked toggle, or -1 when none is checked.
	/// </summary>
	int GetSelectedLanguageIndex() {
		for (int i = 0; i < languageToggles.Count; ++i) {
			if (languageToggles [i].value) {
				return i;
			}
		}
		return -1;
	}

	int GetSelectedTranslatorIndex() {
		for (int i = 0; i < translatorToggles.Count; ++i) {
			if(translatorToggles[i].value){
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Only a checked toggle other than the committed _languageIndex asks for confirmation, for
	/// example committed 0 and the user checks 3. Yes sends Player:setLanguage, and only a
	/// successful reply commits the index, switches the client language and marks a deep restart.
	/// No re-checks the committed toggle; that fires this handler again, but the selected index
	/// then equals _languageIndex, so no second popup opens.
	/// </summary>
	public void OnToggleChanged() {
		int index = GetSelectedLanguageIndex ();
		if (_languageIndex != index && index != -1) {
			var param = new MessageBoxWith2Buttons.Parameter ();
			param.title = ScriptLocalization.Get ("alliance_confirm_title", true);
			param.content = ScriptLocalization.Get ("settings_changed_restart_game_prompt", true);
			param.yes = ScriptLocalization.Get ("id_uppercase_yes", true);
			param.no = ScriptLocalization.Get ("id_uppercase_no", true);
			param.yesCallback = () => {
				// index is captured by the closures, so the reply uses the row that was chosen
				// when the popup opened.
				var it = languageToggles[index].GetComponent<AllianceLanguageRenderer> ();
				Hashtable postData = new Hashtable();
				postData ["lang"] = it.m_Locale;
				MessageHub.inst.GetPortByAction("Player:setLanguage").SendRequest(postData, (ret, data)=>{
					if(ret){
						_languageIndex = index;
						QuadaNo.Localization.Instance.CurrentLanguage = it.m_Locale;
						GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Deep);
					}
				}, true);
			};
			param.noCallback = () => {
				languageToggles[_languageIndex].Set(true);
			};
			UIManager.inst.OpenPopup ("MessageBoxWith2Buttons", param);
		}
	}

	/// <summary>
	/// Translator changes apply at once, with no confirmation or restart; only the PlayerPrefs
	/// locale is updated, and OnShow reads it back.
	/// </summary>
	public void OnTranslatorChanged() {
		var index = GetSelectedTranslatorIndex ();
		if (_translatorIndex != index && index != -1) {
			_translatorIndex = index;
			var item = translatorToggles [index].GetComponent<AllianceLanguageRenderer> ();
			PlayerPrefs.SetString ("Translator Locale", item.m_Locale);
		}
	}

	/// <summary>
	/// The menu handlers map tabs to indexes: 0 settings, 2 menu, 3 contact us, 4 language.
	/// </summary>
	public void OnViewSettingMenu()
	{
		this.SelectedIndex = 2;
	}

	public void OnViewSettingHandler()
	{
		this.SelectedIndex = 0;
	}

	public void OnOpenHelpShift()
	{
		UIManager.inst.OpenPopup ("ContactServicePopup", null); 
	}

	public void OnViewNotificationHandler()
	{
		UIManager.inst.OpenPopup("NotificationSettingPopup", null);
	}

	public void OnViewAccountHandler()
	{
		UIManager.inst.OpenDlg ("Account/AccountDialog", null, true, true, true);
	}

	public void OnViewContractUSHandler()
	{
		this.SelectedIndex = 3;
	}
		
	public void OnViewLanguageHandler() {
		this.SelectedIndex = 4;
	}

	/// <summary>
	/// Pushes the stored values into the toggles. Each Set can fire a toggle handler, which finds
	/// no difference from the stored value and returns without side effects.
	/// </summary>
	private void UpdateUI()
	{
		musicOff.Set (!SettingManager.Instance.IsMusicOff);
		sfxOff.Set (!SettingManager.Instance.IsSFXOff);
		environmentOff.Set (!SettingManager.Instance.IsEnvironmentOff);
		equipmentOn.Set (PlayerData.inst.userData.IsSettingOn (1));
		daltonOff.Set (!SettingManager.Instance.IsDaltonOff);
		prioritySelectionOff.Set (SettingManager.Instance.IsPrioritySelectionOff);

		// The restore button is hidden by default and shown only on iOS devices or in the editor,
		// and then only when the show_restore switch is on; if the grid has no "restore" child,
		// nothing changes.
		Transform restoreButton = buttonsGrid.transform.Find("restore");
		if (restoreButton != null)
		{
			NGUITools.SetActive(restoreButton.gameObject, false);
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.isEditor)
			{
				NGUITools.SetActive(restoreButton.gameObject, SwitchManager.Instance.GetSwitch("show_restore"));
			}
		}
		// For the TorlaZo package, a fixed set of menu entries is forced visible or hidden by
		// child name, so each named child must exist under buttonsGrid.
		if (CustomDefine.IsTorlaZoPackage())
		{
			NGUITools.SetActive(buttonsGrid.transform.Find("settings").gameObject, true);
			NGUITools.SetActive(buttonsGrid.transform.Find("account").gameObject, false);
			NGUITools.SetActive(buttonsGrid.transform.Find("language").gameObject, false);
			NGUITools.SetActive(buttonsGrid.transform.Find("game_help").gameObject, false);
			NGUITools.SetActive(buttonsGrid.transform.Find("game_strategy").gameObject, true);
			NGUITools.SetActive(buttonsGrid.transform.Find("notification").gameObject, false);
			NGUITools.SetActive(buttonsGrid.transform.Find("more_games").gameObject, false);
			NGUITools.SetActive(buttonsGrid.transform.Find("community").gameObject, false);
			NGUITools.SetActive(buttonsGrid.transform.Find("gift_exchange").gameObject, true);
			NGUITools.SetActive(buttonsGrid.transform.Find("real_name_authentication").gameObject, false);
			NGUITools.SetActive(buttonsGrid.transform.Find("term_of_services").gameObject, true);
			NGUITools.SetActive(buttonsGrid.transform.Find("privacy").gameObject, true);
			NGUITools.SetActive(buttonsGrid.transform.Find("logout").gameObject, true);
		}
	}

	public void OnViewMoreGame()
	{
		// The BI payload is an empty BIDataFormat, so all three slots serialize unset.
		BIDataFormat DF = new BIDataFormat();
		string temp = Utils.Object2Json(DF);
		NetWorkDetector.Instance.PushBI("show_more_game", temp);
		UIManager.inst.OpenPopup("MoreGamesPopup", null);
	}

	public void OnViewRecommand()
	{
		// The BI step reports the stronghold level under the key "level".
		BIStep c2 = new BIStep();
		c2.value = PlayerData.inst.CityData.mStronghold.mLevel.ToString();
		c2.key = "level";
		BIDataFormat DF = new BIDataFormat();
		DF.d_c1 = c2;
		string temp = Utils.Object2Json(DF);
		NetWorkDetector.Instance.PushBI("manual_show_review", temp);
		RecommendV2PopUp.Parameter param = new RecommendV2PopUp.Parameter();
		// level becomes the stronghold level only when that level appears in recommendLevels, and
		// stays 0 otherwise. Example: with recommendLevels {5, 10}, a level-10 stronghold opens
		// PlatformRateEntarncePopup with level 10, and a level-7 one opens
		// PlatformRateEntarncePopup1 with level 0.
		int level = 0;
		int[] reviewLevels = AccountManager.Instance.recommendLevels;
		for (int i = 0; i < reviewLevels.Length; ++i)
		{
			if (PlayerData.inst.CityData.mStronghold.mLevel == reviewLevels[i])
			{
				level = reviewLevels[i];
				break;
			}
		}
		param.level = level;
		param.auto = false;
		if (level <= 0)
		{
			UIManager.inst.OpenPopup("PlatformRateEntarncePopup1", param);
		}
		else
		{
			UIManager.inst.OpenPopup("PlatformRateEntarncePopup", param);
		}
	}

	public void OnViewHelp()
	{
		UIManager.inst.OpenPopup("Mod/ModEntrance", null);
	}

	public void OnGameStrategy()
	{
		Application.OpenURL(TorlaZoSdkManager.Instance.Help37Url);
	}

	public void OnViewNews()
	{
		Utils.PopUpCommingSoon ();
	}

	public void OnViewCommunity()
	{
		UIManager.inst.OpenDlg ("Community/CommunityDialog", null, true, true, true);
	}

	public void OnMusicOffHandler()
	{
		// A checked toggle means music plays, so the stored flag is its negation; the setter
		// ignores an unchanged value.
		SettingManager.Instance.IsMusicOff = !(musicOff.value);
	}

	public void OnSFXOffHandler()
	{
		SettingManager.Instance.IsSFXOff = !(sfxOff.value);
	}

	public void OnEnvironmentDetails() {
		// This change needs a restart, so a difference between the stored flag and the negated
		// toggle asks for confirmation. Yes stores the flag and restarts. No flips the toggle
		// back, which re-enters this handler with matching values and ends there.
		if (SettingManager.Instance.IsEnvironmentOff != !environmentOff.value) {
			var param = new MessageBoxWith2Buttons.Parameter ();
			param.title = ScriptLocalization.Get ("alliance_confirm_title", true);
			param.content = ScriptLocalization.Get ("settings_changed_restart_game_prompt", true);
			param.yes = ScriptLocalization.Get ("id_uppercase_yes", true);
			param.no = ScriptLocalization.Get ("id_uppercase_no", true);
			param.yesCallback = () => {
				SettingManager.Instance.IsEnvironmentOff = !environmentOff.value;
				GameEngine.Instance.RestartGame();
			};
			param.noCallback = () => {
				environmentOff.value = !environmentOff.value;
			};
			UIManager.inst.OpenPopup ("MessageBoxWith2Buttons", param);
		}
	}

	public void OnPrioritySelection()
	{
		// Here the toggle maps directly to the flag, and the early return absorbs the re-entry
		// from UpdateUI's Set. Each change shows a three-second toast naming the new preference.
		if (prioritySelectionOff.value == SettingManager.Instance.IsPrioritySelectionOff)
		{
			return;
		}

		if (prioritySelectionOff.value)
		{
			UIManager.inst.toast.Show(Utils.XLAT("toast_settings_tap_select_preference_march_success"),null,3f,false);
			SettingManager.Instance.IsPrioritySelectionOff = true;
		}
		else
		{
			UIManager.inst.toast.Show(Utils.XLAT("toast_settings_tap_select_preference_city_success"),null,3f,false);
			SettingManager.Instance.IsPrioritySelectionOff = false;
		}
	}

	public void OnShowEquipment() {
		// Equipment display is user-data setting 1. A change is sent as {"setting": {"1": 1 or 0}}
		// through Player:setSetting; the local user data is not modified here.
		if (equipmentOn.value != PlayerData.inst.userData.IsSettingOn (1)) {
			var setting = new Hashtable ();
			setting [1.ToString ()] = equipmentOn.value ? 1 : 0;
			var postData = new Hashtable ();
			postData ["setting"] = setting;
			MessageHub.inst.GetPortByAction ("Player:setSetting").SendRequest (postData);
		}
	}

	public void OnGiftExchange() {
		UIManager.inst.OpenPopup ("GiftExchange/GiftExchangePopup", null);
	}

	/// <summary>
	/// Both legal entries open the same dialog with different localization keys, which
	/// TermsOfServiceDialog translates.
	/// </summary>
	public void OnTermsOfService() {
		UIManager.inst.OpenDlg ("Community/TermsOfServiceDialog", new TermsOfServiceDialog.Parameter {
			title = "settings_uppercase_terms_of_service",
			description = "settings_terms_of_service_description"
		}, true, true, true);
	}

	public void OnPrivacy() {
		UIManager.inst.OpenDlg ("Community/TermsOfServiceDialog", new TermsOfServiceDialog.Parameter {
			title = "settings_uppercase_privacy_policy",
			description = "settings_privacy_policy_description"
		}, true, true, true);
	}

	public void OnLogout() {
		// Acts only in the TorlaZo package; elsewhere this handler does nothing.
		if (CustomDefine.IsTorlaZoPackage())
		{
			TorlaZoSdkManager.Instance.Logout();
		}
	}

	public void OnVerication()
	{
		// Blocked in the TorlaZo package, the same rule ChangeView uses to hide the button.
		if (CustomDefine.IsTorlaZoPackage())
			return;
		UIManager.inst.OpenDlg ("VerificationDlg", null, true, true, true);
	}

	public void OnDaltonMode() {
		// Same confirm-and-restart flow as OnEnvironmentDetails, applied to the Dalton flag.
		if (SettingManager.Instance.IsDaltonOff != !daltonOff.value) {
			var param = new MessageBoxWith2Buttons.Parameter ();
			param.title = ScriptLocalization.Get ("alliance_confirm_title", true);
			param.content = ScriptLocalization.Get ("settings_changed_restart_game_prompt", true);
			param.yes = ScriptLocalization.Get ("id_uppercase_yes", true);
			param.no = ScriptLocalization.Get ("id_uppercase_no", true);
			param.yesCallback = () => {
				SettingManager.Instance.IsDaltonOff = !daltonOff.value;
				GameEngine.Instance.RestartGame();
			};
			param.noCallback = () => {
				daltonOff.value = !daltonOff.value;
			};
			UIManager.inst.OpenPopup ("MessageBoxWith2Buttons", param);
		}
	}

	/// <summary>
	/// Outside special channels the recommend entry is always allowed; inside them,
	/// DB_MoreGame.CanRecommend decides.
	/// </summary>
	protected bool ShouleShowRecommendFeature{
		get {
			if (!CustomDefine.IsSpecialChannel ()) {
				return true;
			}
			return ConfigManager.inst.DB_MoreGame.CanRecommend();
		}
	}
	#endregion
	#endregion

	/// <summary>
	/// Optional show parameter; OnShow reads iOSExchangeSwitch only when the passed parameter is of
	/// this type.
	/// </summary>
	public class Parameter : DialogParameter
	{
		public bool iOSExchangeSwitch;
	}
}

#endregion
