/*
 * Shows the local player's steel amount with thousands formatting. The label is refreshed on
 * enable and whenever the user database reports an update for the player's own uid.
 */
using UnityEngine;
using DB;

public class SteelComponent : MonoBehaviour {

    public UILabel current;
    private void OnEnable(){
        current.text = Utils.FormatThousands(PlayerData.inst.userData.currency.steel.ToString());
        
        // Subscribes on every enable; OnDisable unsubscribes again.
        DBManager.inst.DB_User.onDataUpdate += OnPlayerStatChanged;
    }

    private void OnDisable(){
        DBManager.inst.DB_User.onDataUpdate -= OnPlayerStatChanged;
    }

    public void OnClick(){
        
    }

    private void OnPlayerStatChanged(long uid){
        // Any exception during the refresh is swallowed, and the label keeps its previous text.
        try
        {
            if (uid == PlayerData.inst.uid)
            {
                current.text = Utils.FormatThousands(PlayerData.inst.userData.currency.steel.ToString());
            }
        }
        catch
        {
        }
    }
}
