/*
 * Compares the viewer's benefits with a scouted enemy's. OnOpen copies the enemy info, the
 * per-category status and five element dictionaries from the Parameter. OnShow then runs Init,
 * which sets both avatars and names, adds one table row per category cloned from the shared
 * template, and repositions the table. A category is skipped when its dictionary is null or empty
 * or its status equals LevelType.Forbidden. With no enemy info, only the enemy icon is hidden and
 * no rows are drawn.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

public class ScoutBenefitComparisonPopup : Popup
{
    public UITexture selfIcon;
    public UILabel selfName;
    public UITexture otherIcon;
    public UILabel otherName;
    public UITable table;
    public GameObject template;

    /// <summary>
    /// These fields are set in OnOpen and read in Init, so OnOpen must run before OnShow.
    /// </summary>
    protected EnemyBaseInfo enemyBaseInfo;
    protected TypeStatus typeStatus;



    protected Dictionary<string, BenefitComparisonElement> acElements;
    protected Dictionary<string, BenefitComparisonElement> researchElements;
    protected Dictionary<string, BenefitComparisonElement> equipmentElements;
    protected Dictionary<string, BenefitComparisonElement> talentElements;
    protected Dictionary<string, BenefitComparisonElement> buildingElements;
    
    /// <summary>
    /// Carries everything OnOpen copies into the popup's fields. Its reseachElements member feeds
    /// the researchElements field.
    /// </summary>
    public class Parameter : PopupParameter
    {
        public EnemyBaseInfo enemyBaseInfo;
        public TypeStatus typeStatus;
        public Dictionary<string, BenefitComparisonElement> acElements;
        public Dictionary<string, BenefitComparisonElement> reseachElements;
        public Dictionary<string, BenefitComparisonElement> equipmentElements;
        public Dictionary<string, BenefitComparisonElement> talentElements;
        public Dictionary<string, BenefitComparisonElement> buildingElements;
    }

    public class EnemyBaseInfo
    {
        public string portrait;
        public string icon;
        public string name;
        public int lordTitleId;
    }

    /// <summary>
    /// Each status is compared only against (int)LevelType.Forbidden. Any other value lets that
    /// category draw if it has elements.
    /// </summary>
    public class TypeStatus
    {
        public int talentStatus;
        public int equipmentStatus;
        public int researchStatus;
        public int buildingStatus;
        public int acStatus;
    }

    void Init()
    {
        // The early return also skips the viewer's name, icon and every comparison row, so none of
        // those are touched in this case.
        if (enemyBaseInfo == null)
        {
            NGUITools.SetActive(otherIcon.gameObject, false);

            return;
        }

        long userPortrait = 0;
        // The enemy portrait arrives as a string and is parsed into a long, starting from 0,
        // before the portrait path is built.
        DB.DatabaseTools.UpdateData(enemyBaseInfo.portrait, ref userPortrait);

        CustomIconLoader.Instance.requestCustomIcon(otherIcon, DB.UserData.BuildPortraitPath(userPortrait),
            enemyBaseInfo.icon);

        //for avatar head component
        LordTitlePayload.Instance.ApplyUserAvator(otherIcon, enemyBaseInfo.lordTitleId);

        otherName.text = enemyBaseInfo.name;

        DB.UserData ud = PlayerData.inst.userData;
        selfName.text = ud.userName_Alliance_Name;
        CustomIconLoader.Instance.requestCustomIcon(selfIcon, DB.UserData.BuildPortraitPath(ud.portrait),
            ud.Icon);

        //for avatar head component
        LordTitlePayload.Instance.ApplyUserAvator(selfIcon, ud.LordTitle);

        // Rows are added as table children in this order: alliance warfare, research, talents,
        // equipment, buildings.
        DrawAcComparison();
        DrawResearchComparison();
        DrawTalentComparison();
        DrawEquipmentComparison();
        DrawBuildingComparison();

        // The table is repositioned once, after all rows exist, so it lays them out together.
        table.Reposition();
    }

    private void DrawAcComparison()
    {
        // typeStatus is read without a null check, so it must be supplied whenever enemyBaseInfo
        // is.
        if (acElements == null || acElements.Count == 0 || typeStatus.acStatus == (int) LevelType.Forbidden)
        {
            return;
        }

        // AddChild clones the template under the table. The clone is activated explicitly, so it
        // shows even if the template itself is inactive.
        GameObject acGameObject = NGUITools.AddChild(table.gameObject, template);
        NGUITools.SetActive(acGameObject, true);
        var acData = new BenefitComparisonComponentData(acElements, "alliance_warfare_name");
        acGameObject.GetComponent<BenefitComparisonComponent>().FeedData(acData);
    }

    private void DrawResearchComparison()
    {
        if (researchElements == null || researchElements.Count == 0 || typeStatus.researchStatus == (int) LevelType.Forbidden)
        {
            return;
        }

        GameObject researchGameObject = NGUITools.AddChild(table.gameObject, template);
        NGUITools.SetActive(researchGameObject, true);
        var researchData = new BenefitComparisonComponentData(researchElements, "id_uppercase_research");
        researchGameObject.GetComponent<BenefitComparisonComponent>().FeedData(researchData);
    }

    private void DrawEquipmentComparison()
    {
        if (equipmentElements == null || equipmentElements.Count == 0 || typeStatus.equipmentStatus == (int) LevelType.Forbidden)
        {
            return;
        }

        GameObject equipmentGameObject = NGUITools.AddChild(table.gameObject, template);
        NGUITools.SetActive(equipmentGameObject, true);
        var equipmentData = new BenefitComparisonComponentData(equipmentElements, "id_uppercase_equipment");
        equipmentGameObject.GetComponent<BenefitComparisonComponent>().FeedData(equipmentData);
    }

    private void DrawBuildingComparison()
    {
        if (buildingElements == null || buildingElements.Count == 0 || typeStatus.buildingStatus == (int) LevelType.Forbidden)
        {
            return;
        }

        GameObject buildingGameObject = NGUITools.AddChild(table.gameObject, template);
        NGUITools.SetActive(buildingGameObject, true);
        var buildingData = new BenefitComparisonComponentData(buildingElements, "mail_scout_report_uppercase_buildings_subtitle");
        buildingGameObject.GetComponent<BenefitComparisonComponent>().FeedData(buildingData);
    }

    private void DrawTalentComparison()
    {
        if (talentElements == null || talentElements.Count == 0 || typeStatus.talentStatus == (int) LevelType.Forbidden)
        {
            return;
        }

        GameObject talentGameObject = NGUITools.AddChild(table.gameObject, template);
        NGUITools.SetActive(talentGameObject, true);
        var talentData = new BenefitComparisonComponentData(talentElements, "id_uppercase_lord_talents");
        talentGameObject.GetComponent<BenefitComparisonComponent>().FeedData(talentData);
    }

    void Dispose()
    {
    }

    public void OnCloseBtnClick()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    /// <summary>
    /// orgParam must be a Parameter. The as-cast is repeated for each field and is not
    /// null-checked.
    /// </summary>
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        enemyBaseInfo = (orgParam as Parameter).enemyBaseInfo;
        typeStatus = (orgParam as Parameter).typeStatus;
        acElements = (orgParam as Parameter).acElements;
        researchElements = (orgParam as Parameter).reseachElements;
        equipmentElements = (orgParam as Parameter).equipmentElements;
        talentElements = (orgParam as Parameter).talentElements;
        buildingElements = (orgParam as Parameter).buildingElements;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        Init();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        // Dispose runs before the base close handling.
        Dispose();
        base.OnClose(orgParam);
    }
}
