/*
 * A quote tick passed to ExecQuote, and item data whose Close is StgGridTick's reference price
 * when RbQuote is unchecked.
 */
using System;
using System.Collections.Concurrent;

namespace calbeTia
{
    public class QuoteEntry
    {
        public DateTime timestamp;
        public string symbol;
        public decimal price;
    }
    public class ClsItemData
    {
        public decimal Close;
    }
}
