/*
 * An order's side and price. Create rounds buy prices down and sell prices up to the tick size,
 * and leaves the other fields at their defaults.
 */
namespace calbeTia
{
    public class ClsOrder
    {
        public string symbol;
        public string bs;
        public decimal qty;
        public decimal price;
        public string orderId;
        public static ClsOrder Create(decimal price, string bs, decimal tickSize, decimal precision)
        {
            return new ClsOrder
            {
                bs = bs,
                price = bs == "Buy" ? ClsUtil.Floor(price, tickSize) : ClsUtil.Ceiling(price, tickSize),
            };
        }
    }
}
