/*
 * Defines message bodies that are plain field bags with no behaviour of their own; NetParent's
 * reflection writes and reads their public instance fields in the order declared here. That order
 * is therefore the text format: moving, adding or removing a field shifts every later value in
 * lines written before the change. A body's line sits in the envelope's last field, which takes
 * all remaining text, so the body's own separators pass through the envelope unsplit. Calling
 * MyReadString on a body object then splits that text.
 */
namespace CommonClassLib
{
    /// <summary>
    /// Message bodies carried in NetInfo.infoT, with the fields the wrappers set and read.
    /// </summary>
    public class MarketInfo : NetParent
    {
        /// <summary>
        /// Field 1 of 34, so a fully written MarketInfo line has 33 separators; MyToString writes a
        /// null field as empty text, which keeps the count fixed.
        /// </summary>
        public string code;
        public string currPrice;
        public string currNumber;
        public string open;
        public string close;
        public string oldClose;
        public string high;
        public string low;
        public string limitDownPrice;
        public string limitUpPrice;
        public string salePrice;
        public string salePrice2;
        public string salePrice3;
        public string salePrice4;
        public string salePrice5;
        public string saleNumber;
        public string saleNumber2;
        public string saleNumber3;
        public string saleNumber4;
        public string saleNumber5;
        public string buyPrice;
        public string buyPrice2;
        public string buyPrice3;
        public string buyPrice4;
        public string buyPrice5;
        public string buyNumber;
        public string buyNumber2;
        public string buyNumber3;
        public string buyNumber4;
        public string buyNumber5;
        public string exchangeCode;
        public string holdNum;
        public string filledNum;
        /// <summary>
        /// Being last, time also receives any text beyond the 33rd separator, separators included:
        /// a line with one extra part "a|b" at the end sets time to "a|b".
        /// </summary>
        public string time;
    }

    /// <summary>
    /// Reading "u|p" sets userId "u" and userPwd "p"; reading "u" leaves userPwd null, but writing
    /// that back gives "u|", and reading that sets userPwd to empty text rather than null.
    /// </summary>
    public class LoginInfo : NetParent
    {
        public string userId;
        public string userPwd;
    }

    /// <summary>
    /// All six fields are strings, so each part is stored as text without parsing, and an empty
    /// part becomes empty text, not null.
    /// </summary>
    public class OrderInfo : NetParent
    {
        public string code;
        public string buySale;
        public string orderPrice;
        public string orderNumber;
        public string exchangeCode;
        /// <summary>
        /// As the last field, addReduce also takes any trailing text; an earlier field whose value
        /// contains '|' moves every later value one place when the line is read back.
        /// </summary>
        public string addReduce;
    }

    /// <summary>
    /// An empty line still sets orderNo to empty text, because splitting empty text yields one
    /// part; exchangeCode and systemNo then stay null.
    /// </summary>
    public class CancelInfo : NetParent
    {
        public string orderNo;
        public string exchangeCode;
        public string systemNo;
    }

    /// <summary>
    /// Eleven string fields; a line with fewer parts leaves the trailing ones, such as FCurrencyNo
    /// and FState, null.
    /// </summary>
    public class LoginResponseInfo : NetParent
    {
        public string userId;
        public string userName;
        public string userType;
        public string loginPwd;
        public string accountNo;
        public string tradePwd;
        public string isSimulation;
        public string frontendIp;
        public string frontendPort;
        public string FCurrencyNo;
        public string FState;
    }

    /// <summary>
    /// All 28 fields are strings, so orderNumber, orderPrice and the filled values are read without
    /// any check that they hold numbers.
    /// </summary>
    public class OrderResponseInfo : NetParent
    {
        public string userId;
        public string acceptType;
        public string systemNo;
        public string localNo;
        public string orderNo;
        public string orderMethod;
        public string exchangeCode;
        public string code;
        public string buySale;
        public string orderNumber;
        public string orderPrice;
        public string filledNumber;
        public string filledPrice;
        public string priceType;
        public string htsType;
        public string orderDate;
        public string orderTime;
        public string errorCode;
        public string orderState;
        public string FIsRiskOrder;
        public string cancelUserId;
        public string triggerPrice;
        public string validDate;
        public string addReduce;
        public string strategyId;
        public string cancelTime;
        public string MaxShow;
        public string MinQty;
    }

    /// <summary>
    /// All 21 fields are strings, so a line round-trips unchanged except that null fields come back
    /// as empty text.
    /// </summary>
    public class FilledResponseInfo : NetParent
    {
        public string userId;
        public string accountNo;
        public string filledNo;
        public string orderNo;
        public string systemNo;
        public string localNo;
        public string exchangeCode;
        public string code;
        public string buySale;
        public string filledNumber;
        public string filledPrice;
        public string filledDate;
        public string filledTime;
        public string commsion;
        public string HTSCode;
        public string errorCode;
        public string deliveryDate;
        public string filledType;
        public string orderType;
        public string validDate;
        public string addReduce;
    }

    /// <summary>
    /// Seventeen string fields, ending with FIsRiskOrder, which takes any trailing text.
    /// </summary>
    public class CancelResponseInfo : NetParent
    {
        public string userId;
        public string accountNo;
        public string systemNo;
        public string orderNo;
        public string cancelNo;
        public string exchangeCode;
        public string code;
        public string buySale;
        public string orderNumber;
        public string orderPrice;
        public string filledNumber;
        public string cancelNumber;
        public string tradeType;
        public string priceType;
        public string htsType;
        public string errorCode;
        public string FIsRiskOrder;
    }

    /// <summary>
    /// Mixes string fields with int and decimal ones. A numeric field is set only when its part is
    /// non-empty, through Convert.ChangeType with the invariant culture. So an empty part keeps 0,
    /// while "1.5" in an int field throws FormatException partway through reading, leaving the
    /// earlier fields already set.
    /// </summary>
    public class OrderStatusInfo : NetParent
    {
        public string exchangeNo;
        public string contractNo;
        public string orderNo;
        public int orderNumber;
        public int filledNumber;
        /// <summary>
        /// Decimals are written with the invariant culture, so 1.5 becomes "1.5" with a point on
        /// any machine locale, matching how they are read back.
        /// </summary>
        public decimal filledAdvPrice;
        public int buyHoldNumber;
        public decimal buyHoldOpenPrice;
        public decimal buyHoldPrice;
        public int saleHoldNumber;
        public decimal saleHoldOpenPrice;
        public decimal saleHoldPrice;
        public string isCanceled;
        public decimal filledTotalFee;
        public int status;
        public string accountNo;
        public string holdType;
        public decimal holdMarginBuy;
        public decimal holdMarginSale;
        public decimal currPrice;
        public decimal floatProfit;
    }

    /// <summary>
    /// The first 17 fields are strings and are read as given. From unexpiredProfit on, all fields
    /// except currencyNo are decimals, so those parts must be empty or invariant-culture numbers.
    /// </summary>
    public class AccountResponseInfo : NetParent
    {
        public string userId;
        public string accountNo;
        public string oldCanUse;
        public string oldBalance;
        public string oldAmount;
        public string inMoney;
        public string outMoney;
        public string todayCanUse;
        public string todayBalance;
        public string todayAmount;
        public string freezenMoney;
        public string margin;
        public string commission;
        public string floatingProfit;
        public string netProfit;
        public string profitRate;
        public string riskRate;
        public decimal unexpiredProfit;
        public string currencyNo;
        public decimal currencyRate;
        public decimal unaccountProfit;
        public decimal keepDeposit;
        public decimal royalty;
        public decimal credit;
        public decimal FAddCapital;
        public decimal FIniEquity;
        public decimal FMortgageMoney;
        public decimal MarginLimit;
        public decimal BorrowValue;
        public decimal T1;
        public decimal T2;
        public decimal T3;
        public decimal TN;
        /// <summary>
        /// As the last field, tradeLimit receives all trailing text; if that text holds a
        /// separator, the decimal conversion throws.
        /// </summary>
        public decimal tradeLimit;
    }

    /// <summary>
    /// Of 21 fields, only FClientNo through FDirect and FOpenDate are strings. For the fields
    /// declared int, "100" sets the value while "100.0" throws on reading.
    /// </summary>
    public class HoldResponseInfoStock : NetParent
    {
        public string FClientNo;
        public string FExchangeNo;
        public string FCommodityNo;
        public string FDirect;
        public decimal FHoldPrice;
        public int FCanTradeVol;
        public int FTodayBuyVol;
        public int FTodaySaleVol;
        public int FHoldVol;
        public int FFrozenVol;
        public decimal FTotalBuyMoney;
        public decimal FTotalSellMoney;
        public int FTotalBuyVol;
        public int FTotalSellVol;
        public string FOpenDate;
        public decimal FFlatProfit;
        public int FHkexT1;
        public int FHkexT2;
        public int FHkexT3;
        public int FSettledVol;
        public int FUnsettleVol;
    }

    /// <summary>
    /// FLotSize is text, while FLowerTick and FDotNum are int and FUpperTick is decimal, so only
    /// those last three need number-shaped parts; an empty part leaves them 0.
    /// </summary>
    public class ContractStockHK : NetParent
    {
        public string FExchangeNo;
        public string FExchange2;
        public string FCommodityNo;
        public string FCommodityName;
        public string FCurrencyNo;
        public string FCurrencyName;
        public string FLotSize;
        public int FLowerTick;
        public int FDotNum;
        public decimal FUpperTick;
    }
}
