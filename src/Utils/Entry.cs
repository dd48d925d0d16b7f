namespace calbeTia
{
    public class ClsOrder
    {
        public string symbol;
        public string bs;
        public decimal qty;
        public decimal price;
        public string orderId;
    }
}
