// Stand-in for the outside gold trade and market-data library (ShZdKsGold), which can't be had
// here: the reply envelope and the record structs, with only the members that ZensaTix uses.
using System;

namespace ShZdKsGoldCommon
{
    /// <summary>
    /// One reply: InfoType names it, obj1 holds the record and obj2 the CThostFtdcRspInfoField
    /// when IsError; isLast marks a query's last record.
    /// </summary>
    public class OtherInfo
    {
        public int InfoType;
        public bool IsError;
        public bool isLast;
        public object obj1;
        public object obj2;
    }

    public class InfoEventHandler : EventArgs
    {
        public OtherInfo EventArg;
    }

    public struct CThostFtdcRspInfoField
    {
        public int ErrorID;
        public string ErrorMsg;
    }

    public struct CThostFtdcRspUserLoginField
    {
        public string AccountID;
        public string ClientID;
        public string clientName;
        public string Password;
        public int FrontID;
        public int SessionID;
        public string SeatNo;
        public string TradeCode;
    }

    public struct CThostFtdcInstrumentField
    {
        public string InstID;
        public string Name;
        public string MarketID;
        public int Unit;
        public double Tick;
    }

    public struct CThostFtdcInvestorPositionField
    {
        public string ClientID;
        public string InstID;
        public string MarketID;
        public int LongPosi;
        public double LongPosiAvgPrice;
        public double LongOpenAvgPrice;
        public int LongPosiFrozen;
        public int LongPosiVol;
        public int TodayLong;
        public int TodayOffsetLong;
        public int LastLong;
        public int ShortPosi;
        public double ShortPosiAvgPrice;
        public double ShortOpenAvgPrice;
        public int ShortPosiFrozen;
        public int ShortPosiVol;
        public int TodayShort;
        public int TodayOffsetShort;
        public int LastShort;
    }

    public struct CThostFtdcTradingAccountField
    {
        public string ClientID;
        public double AvailCap;
        public double TotalFrozen;
        public double PosiMargin;
        public double StorageMargin;
        public double PickUpMargin;
        public double MiddleMargin;
        public double TotalFee;
        public double TodayIn;
        public double TodayOut;
    }

    public struct CThostFtdcOrderField
    {
        public string ClientID;
        public string InstID;
        public string MarketID;
        public string OrderRef;
        public string LocalOrderNo;
        public char BuyOrSell;
        public char OffsetFlag;
        public double Price;
        public int Amount;
        public int MatchQty;
        public int CancelQty;
        public char Status;
        public string EntrustTime;
        public string CancelTime;
    }

    public struct CThostFtdcInputOrderField
    {
        public int SessionID;
        public string SeatID;
        public string TradeCode;
        public string InstID;
        public string MarketID;
        public string OrderRef;
        public char BuyOrSell;
        public char OffsetFlag;
        public double Price;
        public int Amount;
    }

    public struct CThostFtdcRspInputOrderField
    {
        public string OrderRef;
    }

    public struct CThostFtdcInputOrderActionField
    {
        public string LocalOrderNo;
        public string MarketID;
        public string OrderRef;
    }

    public struct CThostFtdcRspInputOrderActionField
    {
        public string LocalOrderNo;
        public string OrderRef;
    }

    public struct CThostFtdcQryOrderField
    {
        public string ClientID;
    }

    public struct CThostFtdcTradeField
    {
        public string ClientID;
        public string InstID;
        public string MarketID;
        public string MatchNo;
        public int MatchDate;
        public string MatchTime;
        public double Price;
        public int Volume;
        public char BuyOrSell;
        public char OffSetFlag;
        public string OrderRef;
        public string LocalOrderNo;
        public double Trade_fee;
        public int Order_flag;
    }

    public struct CThostFtdcDepthMarketDataField
    {
        public string InstID;
        public string MarketName;
        public double Last;
        public double Open;
        public double High;
        public double Low;
        public double Close;
        public double PreClose;
        public double highLimit;
        public double lowLimit;
        public int Volume;
        public int OpenInt;
        public string QuoteTime;
        public double Ask1, Ask2, Ask3, Ask4, Ask5;
        public int AskLot1, AskLot2, AskLot3, AskLot4, AskLot5;
        public double Bid1, Bid2, Bid3, Bid4, Bid5;
        public int BidLot1, BidLot2, BidLot3, BidLot4, BidLot5;
    }
}
