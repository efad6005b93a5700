using UnityEngine;

/// <summary>
/// After the base Init, which may hide the object, it re-activates itself and shows either the
/// dragon and skill list or the noDragon label, depending on whether data is of the expected type.
/// </summary>
public class DragonSkillForWarReportDetailComponent : DragonSkillForWarReportComponent {
    public UILabel noDragon;

    public override void Init()
    {
        base.Init();

        this.gameObject.SetActive(true);
        DragonSkillForWarReportComponentData _data = data as DragonSkillForWarReportComponentData;
        bool haveData = _data != null;

        this.dragon.gameObject.SetActive(haveData);
        this.skillList.gameObject.SetActive(haveData);
        this.noDragon.gameObject.SetActive(!haveData);
    }
}
