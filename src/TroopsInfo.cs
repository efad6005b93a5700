/****************************************************************
 * This file is defining Troops Information in BattleWindow     *
 ****************************************************************/
using UnityEngine;
using DB;

public class TroopsInfo : MonoBehaviour
{
	public MarchViewControler troopsView;
	private MarchData _marchData;
	[SerializeField]
	public long marchIdShowed = -1;
	[SerializeField]
	public long ownerIdShowed = -1;
	public MarchData marchData {
		get{
			return _marchData;
		}
		set{
			_marchData = value;
			if (_marchData != null) {
				marchIdShowed = _marchData.marchId;
				ownerIdShowed = _marchData.ownerUid;
			} else {
				marchIdShowed = 0;
				ownerIdShowed = 0;
			}
		}
	}
	/***************************************************
	 * purpose: To release all resources created from this class.
	 **************************************************/
	public void Dispose()
	{
		marchData = null;
	}

}
