/*
 * Shows a troop's translated name, an amount string and its icon texture, looking the troop up in
 * the unit statistics config by its internal ID. Dispose releases the texture through
 * BuilderFactory.
 */
using UnityEngine;

public class UnitNameCountImageComponent : ComponentRenderBase 
{
	public UITexture iconTexture;
	public UILabel nameLabel;
	public UILabel amountLabel;

	public override void Init ()
	{
		base.Init ();

		UnitNameCountImageComponentData _data = data as UnitNameCountImageComponentData;
		Unit_StatisticsInfo unit = ConfigManager.inst.DB_Unit_Statistics.GetData(_data.unitInternalID);

		nameLabel.text = Utils.XLAT(unit.Troop_Name_LOC_ID);
		amountLabel.text = _data.amountString;

		BuilderFactory.Instance.HandyBuild(iconTexture, unit.Troop_ICON, null, true, false, string.Empty);
	}

	public override void Dispose ()
	{
		BuilderFactory.Instance.Release(iconTexture);
	}
}

public class UnitNameCountImageComponentData : IComponentData
{
	public string unitInternalID;
	public string amountString;

	public UnitNameCountImageComponentData(int unitInternalID, string amountString)
	{
		// The int ID is stored as text because the unit statistics lookup takes a string ID.
		this.unitInternalID = unitInternalID.ToString();
		this.amountString = amountString;
	}

	public UnitNameCountImageComponentData()
	{
	}
}
