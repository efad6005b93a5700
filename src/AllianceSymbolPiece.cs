/*
 * An entry in a symbol picker that holds its list position, set by the panel, and toggles a lock
 * icon whose click shows an unlock toast.
 */
using UnityEngine;

public class AllianceSymbolPiece : MonoBehaviour
{
    [SerializeField]
    private UISprite _spriteLock;

    private int _inidex = -1;
    public int Index{ get { return _inidex; } set { _inidex = value; } }

    public void OnLockIconClick()
    {
        UI.UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_hero_hall_unlock_materials"));
    }

    public void SetLockStatus(bool isLocked)
    {
        NGUITools.SetActive(_spriteLock.gameObject, isLocked);
    }
}
