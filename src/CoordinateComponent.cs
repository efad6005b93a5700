/*
 * Turns a click on a label holding a coordinate such as 1500:1300 into a map jump. OnClick splits
 * the text at ':'. GoToTargetPlace checks the tiles against the matching map's size and whether
 * the kingdom can be reached, then moves the map there and closes open popups and dialogs.
 */
using UnityEngine;
using UI;

[RequireComponent(typeof(UILabel))]
public class CoordinateComponent : MonoBehaviour {

	void OnClick()
	{
		var label = this.GetComponent<UILabel> ();
		var coords = label.text.Split (':');

		if (coords.Length > 1) 
		{
			long x = 0;
			// A part that does not parse leaves its value at 0, text after a second ':' is
			// ignored, and the kingdom always comes from the player's city.
			var param1 = long.TryParse (coords [0], out x);
			long y = 0;
			var param2 = long.TryParse (coords [1], out y);
			var k = PlayerData.inst.CityData.Location.K;
		
			GoToTargetPlace(k,x,y);
		}
	}
	
	protected void GoToTargetPlace(long k,long x,long y)
	{

		//逻辑验证
		if (!MapUtils.IsPitWorld (k)) 
		{
			if (x < 0 || x >= PVPMapData.MapData.TilesPerKingdom.x || y < 0 || y >= PVPMapData.MapData.TilesPerKingdom.y)
			{
				UIManager.inst.toast.Show(Utils.XLAT("toast_chat_share_coordinates_invalid"),  null, 3f, false);
				return;
			}
		}

		if (MapUtils.IsPitWorld (k)) 
		{
			if (x < 0 || x >= PitMapData.MapData.TilesPerKingdom.x || y < 0 || y >= PitMapData.MapData.TilesPerKingdom.y)
			{
				UIManager.inst.toast.Show(Utils.XLAT("toast_chat_share_coordinates_invalid"),  null, 3f, false);
				return;
			}
		}
		
		if (!MapUtils.CanGotoTarget (k))
		{
			UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_target_different_kingdom"),  null, 3f, true);
			return;
		}

		// Outside the two map modes, the mode switch and the jump both run inside the cloud cover
		// callback.
		if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PitMode && GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode) 
		{
			UIManager.inst.Cloud.CoverCloud(delegate() {
				GameEngine.Instance.CurrentGameMode = (MapUtils.IsPitWorld (k) ? GameEngine.GameMode.PitMode : GameEngine.GameMode.PVPMode);
				PVPSystem.Instance.Map.GotoLocation (new Coordinate (k, x, y), false);
			});
		} 
		else
		{
			PVPSystem.Instance.Map.GotoLocation (new Coordinate (k, x, y), false);	
		}
		UIManager.inst.CloseAllPopup (null);
		UIManager.inst.CloseDlg (null);
	}
}
