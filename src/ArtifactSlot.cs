/*
 * Shows one artifact slot of a player's hero. RefreshForPlayer stores the player id, looks up the
 * hero's artifact for the slot index set in the inspector, loads its icon and switches between the
 * equipped and empty layouts. OnClicked reads the stored id, so a refresh must come before the
 * first click. The slot whose index equals the wonder constant hides itself when empty and opens
 * the kingdom artifact popup. Other slots open a details popup for other players or
 * non-interactive slots, and the artifact dialog for the player's own slot.
 */
using UnityEngine;

public class ArtifactSlot : MonoBehaviour
{
    private const int   WONDER_ARTIFACT_SLOT_INDEX        = 1;    // 魔洞圣物栏插槽下标

    [SerializeField]
    private GameObject _rootEquipedState;

    [SerializeField]
    private GameObject _rootUnequpedState;

    [SerializeField]
    private GameObject _rootTagEquipTip;

    [SerializeField]
    private GameObject _rootTagEquipable;

    [SerializeField]
    private UITexture _artifactIcon;

    /// <summary>
    /// Compared with WONDER_ARTIFACT_SLOT_INDEX and also passed to the hero, the city and the
    /// dialog as the slot to read or fill.
    /// </summary>
    [SerializeField]
    private int _artifactSlotIndex;

    protected long _userId;

    /// <summary>
    /// When false, even the player's own slot gets no equip hint and opens only the read-only
    /// details popup.
    /// </summary>
    [SerializeField]
    private bool _interactiveAble       = true;

    protected bool IsSlotForWonder
    {
        get
        {
            return (WONDER_ARTIFACT_SLOT_INDEX == _artifactSlotIndex);
        }
    }

    public void RefreshForPlayer(long uesrId)
    {
        _userId = uesrId;

        DB.HeroData hero = DB.DBManager.inst.DB_hero.Get(_userId);
        // With no hero record the method returns before touching any object, so the slot keeps
        // whatever it showed before.
        if( hero == null )
        {
            return;
        }

        DB.ArtifactData artifactData = hero.GetArtifactBySlotIndex(_artifactSlotIndex);
        if (artifactData != null)
        {
            ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(artifactData.ArtifactId);
            if (artifactInfo != null)
            {
                BuilderFactory.Instance.HandyBuild(_artifactIcon, artifactInfo.ImagePath, null);
            }
        }

        _rootEquipedState.SetActive(artifactData != null);
        _rootUnequpedState.SetActive(artifactData == null);

        // The hint object is only written when the slot is empty.
        if (artifactData == null)
        {
            // The hint shows only on the player's own slots.
            if (_interactiveAble && PlayerData.inst.uid == _userId && !IsSlotForWonder)
            {
                DB.CityData cityData = DB.DBManager.inst.DB_City.GetByUid(_userId);
                if (cityData != null)
                {
                    // The hint lights when the city holds at least one unequipped artifact for
                    // this slot index. If the city record is missing, the hint keeps its previous
                    // state.
                    _rootTagEquipTip.SetActive(cityData.GetAllUnequipedArtifacts(_artifactSlotIndex).Count >0 );
                }
            }
            else
            {
                _rootTagEquipTip.SetActive(false);
            }
        }

        _rootTagEquipable.SetActive(!IsSlotForWonder);

        // The wonder slot disappears entirely when nothing is in it, while normal slots stay
        // visible and show their empty layout.
        if (IsSlotForWonder && (artifactData == null))
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    public void OnClicked()
    {
        DB.HeroData hero = DB.DBManager.inst.DB_hero.Get(_userId);
        DB.ArtifactData artifactData = hero.GetArtifactBySlotIndex(_artifactSlotIndex);

        // The wonder branch is checked first, so it applies to every player and does nothing when
        // the slot is empty.
        if (IsSlotForWonder)
        {
            //  世界最高领主府邸特殊显示逻辑
            if (artifactData != null)
            {
                KingdomArtifactPopup.Parameter param = new KingdomArtifactPopup.Parameter();
                param.artifactId = artifactData.ArtifactId;

                UI.UIManager.inst.OpenPopup("Wonder/KingdomArtifactPopup", param);
            }
        }
        else if ((_userId != PlayerData.inst.uid) || !_interactiveAble)
        {
            if(null != artifactData)
            {
                ArtifactDetailsPopup.Parameter param = new ArtifactDetailsPopup.Parameter();
                param.artifactId = artifactData.ArtifactId;

                UI.UIManager.inst.OpenPopup("Artifact/ArtifactDetailsPopup", param);
            }
        }
        else
        {
            PlayerArtifactDialog.Parameter param = new PlayerArtifactDialog.Parameter();
            param.ArtifactSlotIndex = _artifactSlotIndex;
            UI.UIManager.inst.OpenDlg("PlayerProfile/PlayerArtifactDlg", param, true, true, true);
        }
    }
}
