/// <summary>
/// 交易账号与交易的结构、枚举
/// </summary>
namespace ZensaTix
{
    /// <summary>
    /// 委托单未成交时的返回枚举
    /// </summary>
	public enum OrderSubmitStatus
    {
        /// <summary>
        /// Each member is a char literal, so its value is that character's code. For example,
        /// InsertSubmitted is 48 and ModifyRejected is 54, and casting a value to char gives back
        /// '0' to '6'.
        /// </summary>
        InsertSubmitted = '0',
		CancelSubmitted = '1',
		ModifySubmitted = '2',
		Accepted = '3',
		InsertRejected = '4',
		CancelRejected = '5',
        ModifyRejected ='6',
        
    }

    /// <summary>
    /// 买卖方向
    /// </summary>
    public enum TradeDirection 
    {
        /// <summary>
        /// UnKnow is the number 0, not the character '0', so it stays distinct from Buy, which is
        /// 48.
        /// </summary>
        UnKnow = 0,
        Buy = '0',
        Sell = '1',
    }

    /// <summary>
    /// 交易操作枚举
    /// </summary>
    public enum TradeOperation 
    {
        Open = '0',
        Close = '1',
        ForceClose = '2',
        CloseToday = '3',
        CloseYesterday = '4',
        
    }

    /// <summary>
    /// 持仓方向
    /// </summary>
    public enum PositionDirection 
    {
        UnKnow = 0,
        /// <summary>
        /// Long and Short are '2' and '3', which are 50 and 51 as numbers.
        /// </summary>
        Long = '2',
        Short = '3',       
    }

    /// <summary>
    /// 交易推送信息类型
    /// </summary>
    public enum TradeInfoType
    {
        /// <summary>
        /// The numbers are set explicitly and out of order, so declaration order says nothing about
        /// the values.
        /// </summary>
        Register = 1,        
        Login = 3,
        LogOut =4,
        QueryInstrument = 5,
        QueryFund = 12,
        QueryOrder = 14,
        QueryDeal = 15,
        QueryPosition = 16,
        InsertOrder =6,
        CancelOrder = 9,
        OrderNotify = 7,
        TradeNotify = 11,

        

        Error =2
    }

    internal enum STKCN_AcceptType
    {
        NotAccept = 0, // 未确认
        Accepted = 1,  // 己确认
        Refused = 2,   // 荇确认
        Cancelled = 3, // 已撤销
    }

    public enum OrderStatus
    {
        /// <summary>
        /// No member is 0, so a default OrderStatus matches none of the named statuses.
        /// </summary>
        Submitted = 1, // 己提交
        Queued = 2,    // 挂起等待
        PartTraded = 3,// 部分成交
        AllTraded = 4, // 全部成交
        PartCancelled = 5,// 部份撤单
        AllCancelled = 6, // 全部撤单
        Failed = 7,       // 失败委托
    }
}
