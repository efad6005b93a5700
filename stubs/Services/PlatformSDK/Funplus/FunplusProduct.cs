// Stand-in for the platform SDK's store product (Funplus.FunplusProduct): id, price in millionths of
// the currency unit, currency code and the price as the store shows it.
namespace Funplus
{
    public class FunplusProduct
    {
        private readonly string _productId;
        private readonly string _formattedPrice;

        public FunplusProduct(string productId, long price, string priceCurrencyCode, string formattedPrice)
        {
            _productId = productId;
            Price = price;
            PriceCurrencyCode = priceCurrencyCode;
            _formattedPrice = formattedPrice;
        }

        /// <summary>Price in millionths of the currency unit (4990000 is 4.99).</summary>
        public long Price { get; private set; }

        public string PriceCurrencyCode { get; private set; }

        public string GetProductId()
        {
            return _productId;
        }

        public string GetPriceCurrencyCode()
        {
            return PriceCurrencyCode;
        }

        public string GetFormattedPrice()
        {
            return _formattedPrice;
        }
    }
}
