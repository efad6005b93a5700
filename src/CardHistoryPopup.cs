/// <summary>
/// The prefab class of "Casino/CardHistoryPopup": the fortune teller card history
/// (CasinoCardHistoryPopup), opened with a CasinoCardHistoryPopup.Parameter.
/// </summary>
public class CardHistoryPopup : CasinoCardHistoryPopup
{
}
