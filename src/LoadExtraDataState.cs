/*
 * A splash loading step for extra data. Prepare first reports the step as finished, then starts
 * initialization of many activity, shop and manager singletons without waiting on them. Finish,
 * when the state is not destroyed, runs the base finish, tells the preloader extra data is done,
 * and refreshes progress.
 */
using FenvoVan;
using FenvoVan.Config.ActivityCenter;
using FenvoVan.Config.Shop;

public class LoadExtraDataState : LoadBaseState
{
  private int _total;
  private int _count;

  public override string Key
  {
    get
    {
      return "LoadExtraDataState";
    }
  }

  protected override SplashDataConfig.Phase CurrentPhase
  {
    get
    {
      return SplashDataConfig.Phase.LoadExtraData;
    }
  }

  protected override void Prepare()
  {
    // Finish runs before SendLoader, so the loading sequence does not wait for these
    // initializations.
    this.ImmediatelyLoader();
    this.SendLoader();
  }

  private void SendLoader()
  {
    MarksmanPayload.Instance.Initialize();
    IAPStorePackagePayload.Instance.Initialize();
    IapRebatePayload.Instance.Initialize();
    RebateByRechargePayload.Instance.Initialize();
    JackpotPayload.Instance.Initialize();
    SuperLoginPayload.Instance.Initialize();
    KingdomBuffPayload.Instance.Initialize();
    LotteryDiyPayload.Instance.Initialize();
    DicePayload.Instance.Initialize();
    TradingHallPayload.Instance.Initialize();
    AnniversaryIapPayload.Instance.Initialize();
    MutualAidPayload.Instance.Initialize();
    ValhallaPayload.Instance.Initialize();
    RoulettePayload.Instance.Initialize();
    KingdomBossPayload.Instance.Initialize();
    MerlinTrialsPayload.Instance.Initialize();
    AllianceWarPayload.Instance.Initialize();
    MerlinTowerPayload.Instance.Initialize();
    PeakednessBattlePayload.Instance.Initialize();
    SuperDefendPayload.Instance.Initialize();
    AnniversaryManager.Instance.Initialize();
    Anniversary2YearKingsPayload.Instance.Initialize();
    GloryCallbackActivityPayload.Instance.Initialize();
    ChapelPayload.Instance.Initialize();
    PlayerData.inst.allianceWarManager.OnGameModeReady();
    ActivityManager.Intance.OnGameModeReady();
    AccountManager.Instance.LogUserInfo();
    AllianceManager.Instance.OnGameModeReady();
    SubscriptionSystem.Instance.RequestSubscribeDataNonBlock();
    IAPDailyRechargePackagePayload.Instance.Initialize();
  }

  private void ImmediatelyLoader()
  {
    this.Finish();
  }

  private void OnLoadCallBack(bool success, object result)
  {
    // Counts completed loads. Finish runs only when the count equals _total, so any callback after
    // that point does nothing more.
    ++this._count;
    if (this._count != this._total)
      return;
    this.Finish();
  }

  protected override void Finish()
  {
    // A destroyed state skips the base finish, the preloader notification and the progress
    // refresh.
    if (this.IsDestroy)
      return;
    base.Finish();
    this.Preloader.OnLoadExtraDataFinish();
    this.RefreshProgress();
  }
}
