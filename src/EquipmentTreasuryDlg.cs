/*
 * Treasury dialog with five tabs for one bag type, indexed in this order: scroll chips, scrolls,
 * equipment, gems and materials. OnShow copies the preselections and bag type from its Parameter,
 * then Init picks the starting tab, sets the handbook button text, shows that tab and subscribes
 * to tab and item changes. OnHide disposes the contents and unsubscribes. Each tab switch hides
 * and disposes every content before initializing only the chosen one. Only the gem tab shows the
 * handbook button, which opens the handbook popup for the matching slot type.
 */
using DB;
using UI;

public class EquipmentTreasuryDlg : UI.Dialog
{
    public class Parameter : UI.Dialog.DialogParameter
    {
        public BagType bagType;
        /// <summary>
        /// -1 means no preselection for each of these ids.
        /// </summary>
        public int selcetedChipInfoID = -1;
        public long selectedEquipmentID = -1;
        public int selectedGemId = -1;
    }

    public EquipmentTreasuryTabBar tabBar;
    public EquipmentContent equipmentContent;
    public ScrollContent scrollContent;
    public ScrollChipContent scrollChipContent;
    public MaterialContent materialContent;
    public GemContent gemContent;
    public UIButton gemHandbookBtn;
    public UILabel gemHandbookLabel;

    private int currentSelectedIndex = 0;
    private BagType bagType;
    private int selcetedChipInfoID = -1;
    private long selectedEquipmentID = -1;
    private int selectedGemId = -1;

    public void Init()
    {
        // A preselected equipment wins over a preselected gem. With neither, the index from the
        // previous show is kept, starting at 0, the scroll chip tab. A preselected chip id alone
        // does not change the tab.
        if (selectedEquipmentID != -1)
        {
            currentSelectedIndex = 2;
        }
        else if (selectedGemId != -1)
        {
            currentSelectedIndex = 3;
        }

        // The tab bar callback is attached only afterwards in AddEventHandler, so the starting tab
        // is drawn by the explicit call below rather than through that callback.
        tabBar.SelectedIndex = currentSelectedIndex;

        UpdateHandbookBtnLabel();
        HandleTabSelected(currentSelectedIndex);
        AddEventHandler();
    }

    public void Dispose()
    {
        RemoveEventHandler();
        equipmentContent.Dispose();
        scrollContent.Dispose();
        scrollChipContent.Dispose();
        materialContent.Dispose();
    }

    private void HandleTabSelected(int index)
    {
        currentSelectedIndex = index;
        equipmentContent.gameObject.SetActive(false);
        scrollContent.gameObject.SetActive(false);
        scrollChipContent.gameObject.SetActive(false);
        materialContent.gameObject.SetActive(false);
        gemContent.gameObject.SetActive(false);
        gemHandbookBtn.gameObject.SetActive(false);
        // Every content is disposed on each switch, so returning to a tab rebuilds it from
        // scratch.
        equipmentContent.Dispose();
        scrollContent.Dispose();
        scrollChipContent.Dispose();
        materialContent.Dispose();
        gemContent.Dispose();
        // Indices outside 0 to 4 leave every content and the handbook button hidden.
        switch (index)
        {
            case 0:
                scrollChipContent.gameObject.SetActive(true);
                scrollChipContent.Init(bagType, selcetedChipInfoID);
                break;
            case 1:
                scrollContent.gameObject.SetActive(true);
                scrollContent.Init(bagType);
                break;
            case 2:
                equipmentContent.gameObject.SetActive(true);
                equipmentContent.Init(bagType, selectedEquipmentID);
                break;
            case 3:
                gemContent.gameObject.SetActive(true);
                gemContent.Init(bagType, selectedGemId);
                gemHandbookBtn.gameObject.SetActive(true);
                break;
            case 4:
                materialContent.gameObject.SetActive(true);
                materialContent.Init(bagType);
                break;
        }
    }

    private void AddEventHandler()
    {
        // Plain assignment, so this replaces any earlier tab handler instead of adding a second
        // one.
        tabBar.OnSelectedHandler = HandleTabSelected;
        DBManager.inst.DB_Item.onDataChanged += OnConsumableCountChanged;
    }

    private void RemoveEventHandler()
    {
        tabBar.OnSelectedHandler = null
        ;
        DBManager.inst.DB_Item.onDataChanged -= OnConsumableCountChanged;
    }

    private void OnConsumableCountChanged(long itemId)
    {
    }    
        
    public override void OnShow(UI.UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // A null parameter keeps the preselections and the bag type from the previous show.
        if (orgParam != null)
        {
            this.selcetedChipInfoID = (orgParam as EquipmentTreasuryDlg.Parameter).selcetedChipInfoID;
            this.selectedEquipmentID = (orgParam as EquipmentTreasuryDlg.Parameter).selectedEquipmentID;
            this.selectedGemId = (orgParam as EquipmentTreasuryDlg.Parameter).selectedGemId;
            this.bagType = (orgParam as EquipmentTreasuryDlg.Parameter).bagType;
        }
        Init();
    }

    /// <summary>
    /// 更新按钮中文字
    /// </summary>
    private void UpdateHandbookBtnLabel()
    {
        if (null != gemHandbookLabel)
        {

            // Bag types other than Hero and DragonKnight leave the label text as it was.
            switch (bagType)
            {
                case BagType.Hero:
                    gemHandbookLabel.text = Utils.XLAT("forge_armory_gemstone_display_title");
                    break;
                case BagType.DragonKnight:
                    gemHandbookLabel.text = Utils.XLAT("forge_armory_dk_runestone_display_title");
                    break;
            }
        }
    }


    public override void OnHide(UI.UIControler.UIParameter orgParam)
    {
        this.Dispose();
        base.OnHide(orgParam);
    }

    public void ViewScroll(long targetSelectInfoID)
    {
        // The switch to the scroll tab goes through the tab bar. The target is then located after
        // 0.1 seconds, so the tab change takes effect before the scroll content is asked.
        tabBar.SelectedIndex = 1;
        Utils.ExecuteInSecs(0.1f, delegate
        {
            scrollContent.ViewScroll(targetSelectInfoID);
        });
    }


    #region gemHandbookBtnClicked
    public void OnGemHandbookBtnClicked()
    {
        EquipmentGemHandbookPopup.Parameter param = new EquipmentGemHandbookPopup.Parameter();

        // Hero maps to the lord slot type and DragonKnight to dragon_knight. Any other bag type
        // leaves the parameter at the enum default.
        switch (bagType)
        {
            case BagType.Hero:
                param.slotType = GemConstant.SlotType.lord;
                break;
            case BagType.DragonKnight:
                param.slotType = GemConstant.SlotType.dragon_knight;
                break;
        }
        UIManager.inst.OpenPopup("Gem/EquipGemHandbookPopup", param);
    }
    #endregion
}
