/*
 * Shows a short notice after a building's glory level rises: it reads the old level and the power
 * gain from its parameter, displays the old level, the old level plus one and the power bonus,
 * then closes itself three seconds later.
 */
using UI;
using UnityEngine;

public class BuildingGloryLevelUpPopup : Popup
{
    [SerializeField]
    private UILabel _labelOriginLevel;

    [SerializeField]
    private UILabel _labelNextLevel;

    [SerializeField]
    private UILabel _labelAddedPower;


    private long _originLevel;

    private long _addedPower;


    public class Parameter : PopupParameter
    {
        public long originLevel;

        public long addedPower;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        // The base gets null rather than orgParam; this popup's own values come only from the cast
        // below and keep their previous values if the parameter is another type.
        base.OnShow(null);

        Parameter param = orgParam as Parameter;
        if (param != null)
        {
            _originLevel = param.originLevel;
            _addedPower = param.addedPower;
        }

        UpdateUI();
    }

    private void UpdateUI()
    {
        _labelOriginLevel.text = _originLevel.ToString();
        _labelNextLevel.text = (_originLevel + 1).ToString();
        _labelAddedPower.text = string.Format("{0}{1}{2}", Utils.XLAT("id_power"), "+", _addedPower.ToString());

        Utils.ExecuteInSecs(3f, () =>
        {
            UIManager.inst.ClosePopup(ID);
        });
    }
}
