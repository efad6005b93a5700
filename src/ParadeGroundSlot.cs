/*
 * Shows one parade ground slot as a grid of troop sprites, where the share troopCount/totalCount
 * decides how many are active. Setting unitType to a new valid type destroys the old sprites,
 * takes that type's grid size, computes each grid position in the _troopFormation setter and
 * instantiates one hidden prefab copy per position. Each count change goes through
 * _ResetDisplayCount into displayCount, which shows the first N sprites and hides the rest.
 */
using UnityEngine;

public class ParadeGroundSlot : MonoBehaviour
{
    [SerializeField]
    private long _troopCount;

    [SerializeField]
    private long _totalCount;

    [SerializeField]
    private int _displayCount;

    [SerializeField]
    private TroopType _unitType = TroopType.invalid;

    //Troop Formation
    private int _troopFormationCount;
    private GameObject[] _troopFormationGO;
    private Vector3[] _troopFormationPos;
    private Vector2 _troopFormationLocal;
    /// <summary>
    /// Assigning a grid size (columns in x, rows in y) also rebuilds _troopFormationCount and
    /// _troopFormationPos, so it must run before the sprite array is sized from that count.
    /// </summary>
    private Vector2 _troopFormation
    {
        get
        {
            return _troopFormationLocal;
        }

        set
        {
            _troopFormationLocal = value;
            //calculate formation
            _troopFormationCount = (int)(_troopFormation.x * _troopFormation.y);
            _troopFormationPos = new Vector3[_troopFormationCount];

            //Troop Dir
            Vector3 troopDirX = ParadeGroundConfig.FORMATION_DIR_X * 100f / (value.x * 2);
            Vector3 troopDirY = ParadeGroundConfig.FORMATION_DIR_Y * 100f / (value.y * 2);
            //Troop Pos
            Vector3 startPoint = -troopDirX * (value.x - 1) - troopDirY * (value.y - 1);
            for (int i = 0; i < (int)value.y; ++i)
            {
                for (int j = 0; j < (int)value.x; ++j)
                {
                    _troopFormationPos[i * (int)value.x + j] = startPoint + troopDirX * j * 2 + troopDirY * i * 2;
                    //for cavalry
                    if (unitType == TroopType.class_cavalry && j % 2 == 1)
                    {
                        // Odd cavalry columns move half a step along X, staggering the ranks.
                        _troopFormationPos[i * (int)value.x + j] += troopDirX * 0.5f;
                    }
                    //offset depth for cross layers
                    _troopFormationPos[i * (int)value.x + j].z = -_troopFormationCount + (i * (int)value.x + j);
                }
            }
        }
    }

    /// <summary>
    /// The type is set first so the sprites exist before the count setters decide how many to show.
    /// </summary>
    public void SetSlot(TroopType inType, long inTroopCount, long inTroopTotalCount)
    {
        unitType = inType;
        totalCount = inTroopTotalCount;
        troopCount = inTroopCount;
    }

    public void Clear()
    {
        //troopCount
        troopCount = 0;
        //troopCountTotal
        totalCount = 0;
        //troopUnitName
        unitType = TroopType.invalid;
    }

    public TroopType unitType
    {
        get { return _unitType; }
        set
        {
            if (_unitType != value)
            {
                _unitType = value;

                if (_unitType == TroopType.invalid)
                {
                    _DestroySprites();
                }
                else
                {
                    _CreateSprites();
                }
            }
        }
    }

    public long troopCount
    {
        get { return _troopCount; }
        set
        {
            _troopCount = value;
            // Unlike totalCount, this recomputes the display on every assignment, even of an equal
            // value.
            _ResetDisplayCount();
        }
    }

    public long totalCount
    {
        get { return _totalCount; }
        set
        {
            if (_totalCount != value)
            {
                _totalCount = value;
                _ResetDisplayCount();
            }
        }
    }

    public int displayCount
    {
        get { return _displayCount; }
        set
        {
            if (_displayCount != value)
            {
                // Values above the grid size are capped, so a full slot shows every sprite and no
                // more.
                if (value > _troopFormationCount)
                {
                    _displayCount = _troopFormationCount;
                }
                else
                {
                    _displayCount = value;
                }

                for (int i = _displayCount - 1; i >= 0; --i)
                {
                    _troopFormationGO[i].SetActive(true);
                }
                for (int i = _displayCount; i < _troopFormationCount; ++i)
                {
                    _troopFormationGO[i].SetActive(false);
                }
            }
        }
    }

    //Private Methods
    private void _CreateSprites()
    {
        _DestroySprites();

        _troopFormation = _GetTroopFormationByType();
        _troopFormationGO = new GameObject[_troopFormationCount];

        Object model = _GetTroopModelByType();
        for (int i = 0; i < _troopFormationCount; ++i)
        {
            _troopFormationGO[i] = Instantiate(model) as GameObject;
            _troopFormationGO[i].name = string.Format("{0}_{1}", _unitType.ToString(), 100 + i);
            _troopFormationGO[i].transform.parent = transform;
            _troopFormationGO[i].transform.localPosition = _troopFormationPos[i];
            _troopFormationGO[i].transform.rotation = Quaternion.identity;
        
        
            _troopFormationGO[i].SetActive(false);
            SpriteRenderer spriteRender = _troopFormationGO[i].GetComponent<SpriteRenderer>();
            // Index 0 gets the highest sorting order, matching its lowest z.
            spriteRender.sortingOrder = _troopFormationCount - i;
        }
        // The field is set directly because all new sprites start hidden; the next count change
        // brings the display up to date.
        _displayCount = 0;
    }

    private void _DestroySprites()
    {
        if (_troopFormationGO != null)
        {
            for (int i = 0; i < _troopFormationGO.Length; ++i)
            {
                UnityEngine.Object.Destroy(_troopFormationGO[i]);
            }
        }
    }

    private void _ResetDisplayCount()
    {
        if (_totalCount == 0)
        {
            //No Max position
            displayCount = 0;
        }
        else
        {
            // Example: 50 of 200 troops in a 12-sprite grid gives 0.25 * 12 = 3, plus 1 = 4
            // sprites; 0 of 200 still shows one, and 200 of 200 gives 13, capped to 12.
            displayCount = (int)((_troopCount / (float)_totalCount) * _troopFormationCount) + 1;
        }
    }

    private Vector2 _GetTroopFormationByType()
    {
        switch (unitType)
        {
            case TroopType.class_infantry:
            case TroopType.class_ranged:
            case TroopType.class_artyclose:
                return ParadeGroundConfig.FORMATION_INFANTRY_RANGED_ARTYCLOSE_TROOPS;
            case TroopType.class_cavalry:
                return ParadeGroundConfig.FORMATION_CAVARLY_TROOPS;
            case TroopType.class_artyfar:
                return ParadeGroundConfig.FORMATION_ARTYFAR;
            // Any other type gets a zero grid, so no sprites are created and the null model from
            // _GetTroopModelByType is never instantiated.
            default:
                return Vector2.zero;
        }
    }

    private Object _GetTroopModelByType()
    {
        switch (unitType)
        {
            case TroopType.class_infantry:
                return AssetManager.Instance.HandyLoad("Prefab/ParadeGround/InfantryParadeGround", null);
            case TroopType.class_ranged:
                return AssetManager.Instance.HandyLoad("Prefab/ParadeGround/Ranged", null);
            case TroopType.class_cavalry:
                return AssetManager.Instance.HandyLoad("Prefab/ParadeGround/Cavalry", null);
            case TroopType.class_artyclose:
                return AssetManager.Instance.HandyLoad("Prefab/ParadeGround/ArtyClose", null);
            case TroopType.class_artyfar:
                return AssetManager.Instance.HandyLoad("Prefab/ParadeGround/ArtyFar", null);
            default:
                return null;
        }
    }
}
