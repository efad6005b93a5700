/*
 * Receives callbacks from the Funplus payment SDKs and turns them into events. The product list is
 * stored and announced, and each purchase outcome is reported as true or false through
 * OnBuyCallBack. A store-initiated purchase stores its product id before raising OnTriggerBuy. A
 * non-empty restore result opens a one-button message box.
 */
using System;
using Funplus;
using UI;

public class FunplusPaymentAgent : Funplus.FunplusPayment.IDelegate, Funplus.FunplusThirdPartyPayment.IDelegate
{
    public event Action<bool> OnBuyCallBack;
    public event Action OnFetchProductListFinish;
    public event Action OnTriggerBuy;
    /// <summary>
    /// Starts empty rather than null; it is set by callers or by OnShouldAddStorePayment.
    /// </summary>
    private string _productId  = string.Empty;
    public string ProductId
    {
        get { return _productId; }
        set
        {
            _productId = value;
        }
    }
    /// <summary>
    /// This stays null until OnInitializeSuccess runs, which stores the list it is given.
    /// </summary>
    private System.Collections.Generic.List<FunplusProduct> products;
    public System.Collections.Generic.List<FunplusProduct> Products
    {
        get { return products; }
    }

    public void OnInitializeSuccess(System.Collections.Generic.List<FunplusProduct> products)
    {
        this.products = products;
        if (OnFetchProductListFinish != null)
            OnFetchProductListFinish();

    }

    public void OnInitializeError(FunplusError error)
    {
    }

    /// <summary>
    /// productId and throughCargo are not used; the event reports only success.
    /// </summary>
    public void OnPurchaseSuccess(string productId, string throughCargo)
    {
        if (OnBuyCallBack != null)
            OnBuyCallBack(true);

    }

    public void OnPurchaseError(FunplusError error)
    {
        if (OnBuyCallBack != null)
            OnBuyCallBack(false);
    }

    public void OnShouldAddStorePayment(string productId)
    {
        // Null or empty ids are ignored, so no buy is triggered for them.
        if (!string.IsNullOrEmpty(productId)) 
        {   
            _productId = productId;
            if(OnTriggerBuy != null)
                OnTriggerBuy();
        }
    }

    public void OnRestoreIAPCompletedTransactions(string result)
	{
		// Only whether result is non-empty matters; the popup shows fixed localized text, not the
		// result itself.
		if (!string.IsNullOrEmpty (result)) {
			var parameter = new MessageBoxWith1Button.Parameter ();
			parameter.Title = I2.Loc.ScriptLocalization.Get ("id_uppercase_confirm");
            parameter.Content = I2.Loc.ScriptLocalization.Get ("account_restore_purchases_description");
			parameter.Okay = I2.Loc.ScriptLocalization.Get ("id_uppercase_okay");
			parameter.OkayCallback = null;
			UIManager.inst.OpenPopup ("MessageBoxWith1Button", parameter);
		}
	}

	public void onPurchaseFinished(string throughCargo){}
	public void onPendingPurchaseFound(string throughCargo){}

}
