// Stand-in for the game server's Valhalla valor store (the alliance store's "hallvalor" type): a duke
// or the high lord stocks it with the alliance's sacrifice crystals, the members buy its stock with
// their valor coins (prices from alliance_hero_hall_shop); the alliance store's actions serve it as
// they serve the honor store.
namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        private static readonly AlStore AlValorStore = new AlStore
        {
            Shop = "alliance_hero_hall_shop", Level = "alliance_lv", Fund = "sacrifice_crystal", FundPrice = "sacrifice_crystal_price", FundName = "sacrifice crystals",
            Coin = "valor_coin", CoinPrice = "valor_coin_price", CoinName = "valor coins", Type = "hallvalor", FundHistory = "hallvalor_crystal", CoinHistory = "hallvalor_coin",
        };
    }
}
