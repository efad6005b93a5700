/*
 * A confirmation panel for moving a building. SetDetails fills in the name, owned count and price.
 * It shows the use button when items are owned, or the get-and-use button at zero, and stores
 * three callbacks. Each button destroys the panel's game object and then invokes its own callback.
 */
using UI;
using System;
using UnityEngine;

public class MoveBuildingConfirmation : MonoBehaviour
{
    public UILabel mBuildingName;
    public UILabel mDescription;
    public UILabel mOwnValue;
    public UILabel mGetAndUsePrice;

    public GameObject mGetAndUseBtn;
    public GameObject mUseBtn;

    Action _onUsePressed;
    Action _onGetUsePressed;
    Action _onClosePressed;

    public void SetDetails(string buildingName, string description, int ownValue, int getAndUsePrice, Action onUsePressed, Action onGetUsePressed, Action onClosePressed)
    {
        mBuildingName.text = buildingName;
        mOwnValue.text = Utils.XLAT("Own") + ": " + ownValue.ToString();
        mGetAndUsePrice.text = getAndUsePrice.ToString();

        // At least one owned item shows use; zero shows get-and-use with its price.
        mGetAndUseBtn.SetActive(ownValue == 0);
        mUseBtn.SetActive(ownValue > 0);

        _onUsePressed = onUsePressed;
        _onGetUsePressed = onGetUsePressed;
        _onClosePressed = onClosePressed;
    }

    public void OnUseBtnPressed()
    {
        // Unity defers Destroy until the end of the frame, so the callback on the next line still
        // runs on this component.
        Destroy(this.gameObject);
        _onUsePressed();
    }
    public void OnGetAndUsePressed()
    {
        Destroy(this.gameObject);
        _onGetUsePressed();
    }
    public void OnCloseBtnPressed()
    {
        Destroy(this.gameObject);
        _onClosePressed();
    }
}
