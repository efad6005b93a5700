/*
 * Shows a tooltip for an equipment entry beside a report icon. It picks the left or right arrow by
 * which half of the screen the icon is on. Show fills the icon, level and description, then
 * briefly reparents the tooltip under the icon so that a local x offset is measured from the icon.
 * It then restores the original parent.
 */
using UnityEngine;
using I2.Loc;

public class ReportItemTooltip : MonoBehaviour
{
    private const string defaultItem = "helmet";
    
    public UISprite icon;
    public UILabel itemLevel;
    public UILabel description;
    public UILabel nameBasic;
    public UILabel nameCommon;
    public UILabel nameUncommon;
    public UILabel nameRare;
    public UILabel nameEpic;
    public UILabel nameLegendary;
    public UISprite leftSideArrow;
    public UISprite rightSideArrow;

    private bool _initialized;

    public void Init()
    {
        if (!_initialized)
        {
            _initialized = true;
        }
    }

    public void Show(Hero_EquipmentData item, UISprite resItem)
    {
        ClearData();
        
        // Falls back to the "helmet" sprite when the equipment has no asset file name.
        icon.spriteName = !string.IsNullOrEmpty(item.Asset_Filename) ? item.Asset_Filename : defaultItem;
        itemLevel.text = 1.ToString();
        description.text = ScriptLocalization.Get(item.LOC_Description_ID, true);

        //adjust parent to get right width and height
        Transform oldPanrent = gameObject.transform.parent;
        int activeWidth = leftSideArrow.width;
        var initPos = UICamera.current.cachedCamera.WorldToScreenPoint(resItem.transform.position);
        // Under resItem, the localPosition writes below are relative to the icon's centre. Setting
        // transform.parent back keeps the world position, so the tooltip stays beside the icon
        // after the original parent is restored.
        gameObject.transform.parent = resItem.gameObject.transform;

        //show tooltip and arrow
        if (initPos.x < Screen.width/2)
        {
            rightSideArrow.gameObject.SetActive(false);
            leftSideArrow.gameObject.SetActive(true);
            gameObject.transform.localPosition = new Vector3((resItem.width/2 + activeWidth / 2),
                gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
        } else
        {
            rightSideArrow.gameObject.SetActive(true);
            leftSideArrow.gameObject.SetActive(false);
            gameObject.transform.localPosition = new Vector3((0-activeWidth/2), gameObject.transform.localPosition.y,
                gameObject.transform.localPosition.z);
        }
        gameObject.transform.parent = oldPanrent;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void ClearData()
    {

    }
}
