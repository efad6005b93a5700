/*
 * A HUD element that stores an amount and a total and shows the amount as shortened text. Setting
 * either property rewrites both fields through SetAmounts. Only the amount reaches the label;
 * mMeter is not touched here.
 */
using UnityEngine;

using DB;

public class ResourceHUD : MonoBehaviour
{
    public UISprite mMeter;
    public UILabel mLabel;

    long _amount;

    public long amount
    {
        set
        {
            _amount = value;
            SetAmounts(_amount, _totalAmount);
        }
        get
        {
            return _amount;
        }
    }

    long _totalAmount;

    public long totalAmount
    {
        set
        {
            _totalAmount = value;
            SetAmounts(_amount, _totalAmount);
        }
        get
        {
            return _totalAmount;
        }
    }

    public void SetAmounts(long amount, long totalAmount)
    {
        _amount = amount;
        _totalAmount = totalAmount;

        mLabel.text = Utils.FormatShortThousandsLong(amount);
    }
}
