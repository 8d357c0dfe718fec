/*
 * Bridges a client message protocol, carried as NetInfo records tagged with string codes, to a
 * ShZdKsGoldTradeLib trading session. Register connects and starts a background thread.
 * SendMessage queues refresh requests for that thread, which sends them to the API one at a time.
 * Login waits for its reply, while orders and cancels go to the API at once.
 * tradeOperator_NetHandler receives the API callbacks and caches records in per-kind dictionaries.
 * When a query's last record arrives, or a push is forwarded, it builds replies and raises
 * OnMessageReturn. Register must succeed before SendMessage does anything, and orders need a login
 * first, because order refs and order inputs use the session fields that login stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonClassLib;
using ShZdKsGoldTApi;
using CommonClassLib.Log;
using Log = CommonClassLib.Log;
using CommonClassLib.Tools;
using System.Threading;
using ShZdKsGoldCommon;

namespace ZensaTix
{
    /// <summary>
    /// One instance holds one connection and at most one logged-in session. Its caches and flags
    /// are shared between the caller's thread, the query thread and the API callback thread, so
    /// each dictionary is locked on itself whenever it is touched.
    /// </summary>
    public class TradeWrapper
    {
        //网络连接相关
        bool IsRegister = false;
        /// <summary>
        /// Only ever assigned false, in ClearUserData.
        /// </summary>
        bool IsLogin = false;
        /// <summary>
        /// Set once the first order query ends, with records, empty or in error. Until then
        /// OrderNotify pushes are cached but not forwarded. ClearUserData resets it.
        /// </summary>
        bool IsSubOrders = false;
        /// <summary>
        /// Same gate as IsSubOrders, for TradeNotify pushes and the first trade query.
        /// </summary>
        bool IsSubDeals = false;
        /// <summary>
        /// Prefix for every exchange code sent back. GetExchangeCode returns it bare or joined to a
        /// market id with "_".
        /// </summary>
        string MarketName = "SGE";//黄金交易所
        /// <summary>
        /// Pending refresh requests keyed by message code, so at most one request per code waits at
        /// a time. The query thread empties it on each pass, and DoQueryAsset and DoQueryHold add
        /// to it only when their code is absent.
        /// </summary>
        Dictionary<string, NetInfo> QueryRequestBuffer = new Dictionary<string, NetInfo>();

        /// <summary>
        /// Kept from Register and echoed back in the login reply.
        /// </summary>
        private string FrontIP { get; set; }
        private int FrontPort { get; set; }
        private string LoginUser { get; set; }
        private string ClientID { get; set; }
        /// <summary>
        /// FrontID and SessionID come from the login reply and form the leading digits of each
        /// order ref built by NewOrderRef.
        /// </summary>
        private int FrontID { get; set; }
        private int SessionID { get; set; }
        /// <summary>
        /// SeatID and TradeCode from the login reply are copied into each order input.
        /// </summary>
        private string SeatID { get; set; }
        private string TradeCode { get; set; }
        /// <summary>
        /// Created in Register, which subscribes tradeOperator_NetHandler to it before connecting
        /// so no callback is missed.
        /// </summary>
        private ShZdKsGoldTradeLib tradeOperator;
        /// <summary>
        /// Set by the Register callback and awaited by Register for up to 5 seconds.
        /// </summary>
        private AutoResetEvent registerKey = new AutoResetEvent(false);
        /// <summary>
        /// Reset before each login and set by LoginReturn, whether the login succeeded, failed or
        /// timed out.
        /// </summary>
        private AutoResetEvent loginKey = new AutoResetEvent(false);
        //CTP的请求序列号，每次的交易请求都需要一个请求Id，目前采用当前时间作为请求Id
        private int RequestID = 0;
        //缓存相关
        private Dictionary<string, CThostFtdcInstrumentField> InstrumentBuffer = new Dictionary<string, CThostFtdcInstrumentField>();
        /// <summary>
        /// Keyed by InstID plus "_Long" or "_Short". Each API position record is split into one
        /// copy per side, so an instrument can hold two entries.
        /// </summary>
        private Dictionary<string, CThostFtdcInvestorPositionField> HoldBuffer = new Dictionary<string, CThostFtdcInvestorPositionField>();
        /// <summary>
        /// Keyed by ClientID, so a newer fund record for the same client replaces the older one.
        /// </summary>
        private Dictionary<string, CThostFtdcTradingAccountField> FundBuffer = new Dictionary<string, CThostFtdcTradingAccountField>();
        /// <summary>
        /// Keyed by MatchNo. CountDealAvgPrice scans it by OrderRef to price fills.
        /// </summary>
        private Dictionary<string, CThostFtdcTradeField> DealBuffer = new Dictionary<string, CThostFtdcTradeField>();
        /// <summary>
        /// The exchange's orders, keyed by LocalOrderNo (SaveOrder). Request copies, keyed by
        /// OrderRef, are kept apart in OrderRequestBuffer.
        /// </summary>
        private Dictionary<string, CThostFtdcOrderField> OrderBuffer = new Dictionary<string, CThostFtdcOrderField>();
        /// <summary>
        /// Keyed by OrderRef, filled by SaveRequestOrder when an order is sent. An insert error
        /// reply looks its order up here, because a rejected order has no exchange record.
        /// </summary>
        private Dictionary<string, CThostFtdcOrderField> OrderRequestBuffer = new Dictionary<string, CThostFtdcOrderField>();
        //查询线程
        private Thread queryThread;
        /// <summary>
        /// Loop flag for the query thread. ClearUserData clears it, and Register and a successful
        /// login set it.
        /// </summary>
        private bool IsThreadRun;
        /// <summary>
        /// The query thread's loop, kept so that a login after a logout can start it again.
        /// </summary>
        private ThreadStart queryThreadStart;

        //常量字段
        private const string USER_TYPE = "5";
        /// <summary>
        /// Sent as errorCode on success. DEFAULT_ERROR_RETURN goes out on any API error reply.
        /// </summary>
        private const string SUCCESS_RETURN = "00000";
        private const string DEFAULT_ERROR_RETURN = "11000";
        /// <summary>
        /// Filler values for reply fields this API does not supply.
        /// </summary>
        private const string MISSING_PARAM = "NULL";
        private const string MISSING_DATE = "1970-01-01";
        private const string MISSING_TIME = "00:00:00";

        //买卖、开平标志
        private const char BUY = '0';
        /// <summary>
        /// API-side direction and offset characters. GetBuySale and GetAddReduce map them to the
        /// client's "1" and "2", and the Insert variants map back.
        /// </summary>
        private const char SALE = '1';
        private const char OFFSET_OPEN = '0';
        private const char OFFSET_CLOSE = '1';

        /// <summary>
        /// The accessors lock on this, so adding and removing handlers from several threads cannot
        /// lose a subscription.
        /// </summary>
        public event Action<NetInfo> OnMessageReturn
        {
            add { lock (this) { OnMessageReturnInternel += value; } }
            remove { lock (this) { OnMessageReturnInternel -= value; } }
        }

        /// <summary>
        /// Starts as an empty lambda, so it can be invoked with no subscriber and no null check.
        /// </summary>
        private Action<NetInfo> OnMessageReturnInternel = info => { };

        #region 用户及连接管理

        /// <summary>
        /// 系统初始化
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public bool Register(string serverIp = "192.168.20.78", int serverPort = 46961)
        {
            // A second call returns true at once and keeps the existing connection and query
            // thread.
            if (IsRegister)
            {
                Log.LogManagement.Log("gold_trade", "register already!");
                return true;
            }

            FrontIP = serverIp;
            FrontPort = serverPort;
            // Builds the "host:port" string that connect takes. For example, host h and port 5000
            // give "h:5000".
            string server = FrontIP + ":" + FrontPort.ToString();
            this.tradeOperator = new ShZdKsGoldTradeLib();
            this.tradeOperator.NetHandler +=
                new ShZdKsGoldTradeLib.NInfoEventHandler(tradeOperator_NetHandler);
            // The connect result arrives as a Register callback on another thread. WaitOne below
            // blocks until that callback sets registerKey, or until 5 seconds pass.
            this.tradeOperator.connect(server);
            if (!registerKey.WaitOne(5000))
            {
                Log.LogManagement.Log("gold_trade", Level.Warn, "register timeout!");
                return false;
            }
            else
            {
                //启动query线程
                IsThreadRun = true;
                // The delegate is kept in queryThreadStart so that a login after a logout can
                // build a new thread on the same loop.
                this.queryThread = new Thread(queryThreadStart = new ThreadStart(() =>
                {
                    try
                    {
                        // Checking queryThread against the current thread stops an old loop once a
                        // newer thread has taken the field, or once ClearUserData has set it to
                        // null.
                        while (IsThreadRun && queryThread == Thread.CurrentThread)
                        {
                            List<NetInfo> pendingQueryList = null;
                            // The whole pending set is copied and the buffer cleared under one
                            // lock. Requests arriving during the slow API calls below land in the
                            // next batch.
                            lock (QueryRequestBuffer)
                            {
                                if (QueryRequestBuffer.Count > 0)
                                    pendingQueryList = QueryRequestBuffer.Values.ToList();
                                QueryRequestBuffer.Clear();
                            }
                            if (pendingQueryList != null && pendingQueryList.Count > 0)
                            {
                                pendingQueryList.ForEach(request =>
                                {
                                    // Each code maps to one API query. The replies come back
                                    // through tradeOperator_NetHandler, not here.
                                    switch (request.code)
                                    {
                                        case "ContStLs"://查合约信息
                                            tradeOperator.qryInstrument("", "");
                                            break;
                                        case "HoldStLs"://查持仓
                                            // A position query passes the request's
                                            // localSystemCode. Queries queued by DoQueryHold leave
                                            // that field unset.
                                            // HoldBuffer is emptied first, so the replies rebuild
                                            // it and a closed-out side leaves it.
                                            lock (HoldBuffer) HoldBuffer.Clear();
                                            tradeOperator.qryInvestorPosition("", request.localSystemCode);
                                            break;
                                        case "AccoStLs"://查资金
                                            tradeOperator.qryTradingAccount();
                                            break;
                                        case "OrdeStLs"://查委托
                                            // Order queries are filtered to the logged-in
                                            // ClientID, which is empty before login and after
                                            // logout.
                                            CThostFtdcQryOrderField queryOrder = new CThostFtdcQryOrderField();
                                            queryOrder.ClientID = ClientID;
                                            tradeOperator.qryOrder(queryOrder);
                                            break;
                                        case "FillStLs"://查成交
                                            tradeOperator.qryTrade("", "", "");
                                            break;
                                    }
                                    // Waits 1.1 seconds after each API query, so a batch of N
                                    // requests takes about N × 1.1 seconds. For example, a batch
                                    // with fund and position refreshes takes about 2.2 seconds.
                                    Thread.Sleep(1100);
                                });
                            }
                            // Short pause between polls when nothing is pending. IsThreadRun is
                            // checked again on each pass, so clearing it stops the loop after the
                            // current batch, as does a newer thread taking queryThread.
                            Thread.Sleep(50);
                        }
                    }
                    catch (ThreadAbortException)
                    { }
                    catch (Exception ex)
                    {
                        // Any other exception ends the loop after being logged, and no thread
                        // restarts until ClearUserData sets queryThread to null and a login
                        // follows.
                        LogException(ex);
                    }
                }));
                this.queryThread.Name = "WELROZO_GOLD_QUERY_THREAD";
                // As a background thread it does not keep the process alive on exit.
                this.queryThread.IsBackground = true;
                this.queryThread.Start();

                // IsRegister was set by the callback before it signalled registerKey, so this
                // returns true here.
                return this.IsRegister;
            }
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="info"></param>
        public void SendMessage(NetInfo info)
        {
            try
            {
                // Entry point for every client request. Each code is handled by its own if block
                // and unknown codes do nothing. Exceptions, including parse errors in order
                // fields, are logged and swallowed, so the caller gets no reply for a failed
                // request.
                string code = info.code;
                string clientNo = info.clientNo;

                // A login request is logged by code alone, so its payload in infoT does not reach
                // the log.
                if (code == "LOGINHK1")
                    Log.LogManagement.Log("gold_trade", Level.Debug, "UI request. {0}", code);
                else
                    Log.LogManagement.Log("gold_trade", Level.Debug, "UI request. {0}", info);

                // Before Register succeeds, every request is dropped after a warning.
                if (!IsRegister)
                {
                    Log.LogManagement.Log("gold_trade", Level.Warn, "can not send msg without register.");
                    return;
                }
                // Only messages whose clientNo equals USER_TYPE are handled. The same value is
                // stamped on every outgoing reply.
                if (clientNo != USER_TYPE)
                {
                    Log.LogManagement.Log("ufx_wrapper", Level.Warn, string.Format("incorrect clientNo:[{0}].", info.clientNo));
                    return;
                }

                //刷新数据请求都缓存起来，统一处理
                if (code == "ContStLs" || code == "AccoStLs"
                    || code == "FillStLs" || code == "OrdeStLs" || code == "HoldStLs")
                {
                    // Dictionary.Add throws ArgumentException when the same code is already
                    // pending. The outer catch logs that exception.
                    lock (QueryRequestBuffer)
                        QueryRequestBuffer.Add(info.code, info);
                }

                if (code == "LOGINHK1")
                {
                    // LoginInfo parses the request's infoT text, and only userId and userPwd are
                    // passed on.
                    LoginInfo loginInfo = new LoginInfo();
                    loginInfo.MyReadString(info.infoT);
                    // Clears any leftover signal, such as one from a reply that arrived after an
                    // earlier timeout, so that WaitOne waits for this login's reply.
                    loginKey.Reset();
                    tradeOperator.login(loginInfo.userId, 1, loginInfo.userPwd);
                    // Blocks the caller for up to 7 seconds. On success or an API error,
                    // LoginReturn has already sent the reply and set loginKey. Only a timeout
                    // sends the "11002" reply here.
                    if (!loginKey.WaitOne(7000))
                    {//timeout
                        LoginReturn("11002", "登陆超时，请检查网络，然后再试一次。", new CThostFtdcRspUserLoginField());
                    }
                }
                if (code == "LOGOUTHK1")
                {
                    // A logout is sent only for the account held by the current session. The reply
                    // arrives as a LogOut callback.
                    if (info.accountNo != ClientID)
                    {
                        Log.LogManagement.Log("gold_trade", Level.Warn, "accountNo:{0} is not logined user on current context.");
                        return;
                    }
                    tradeOperator.logout();
                }
                if (code == "OrdeStHK")
                {
                    OrderInfo orderInfo = new OrderInfo();
                    orderInfo.MyReadString(info.infoT);

                    // The OrderRef is made before the order is sent. It is the key shared by the
                    // cached request, the immediate SystStHK reply and all later order and fill
                    // replies, which carry it as systemCode.
                    string orderRef = this.NewOrderRef();
                    string localNo = info.localSystemCode;
                    CThostFtdcOrderField request = new CThostFtdcOrderField();
                    request.InstID = orderInfo.code;
                    // Client "1" becomes BUY and "2" becomes SALE. Any other value throws, and the
                    // order is never sent.
                    request.BuyOrSell = GetInsertBuySale(orderInfo.buySale);
                    // double.Parse and int.Parse use the current culture and throw on malformed
                    // text, which aborts the order before SaveRequestOrder.
                    request.Price = double.Parse(orderInfo.orderPrice);
                    request.Amount = int.Parse(orderInfo.orderNumber);
                    request.MarketID = orderInfo.exchangeCode;
                    // An addReduce of "0" picks open or close from the cached positions. See
                    // GetInsertAddReduce.
                    request.OffsetFlag = GetInsertAddReduce(orderInfo.addReduce, orderInfo.code, orderInfo.buySale);
                    request.OrderRef = orderRef;

                    // Cached before sending so an insert error callback can find the order by its
                    // ref. This must come before tradeOperator.Order.
                    SaveRequestOrder(request);
                    // Tells the client the OrderRef it will see in later replies, paired with the
                    // client's own localSystemCode, before the exchange has answered.
                    OnSystemIDReturn(SUCCESS_RETURN, "", orderInfo, orderRef, localNo);
                    // The API input takes the session fields from the login reply plus a copy of
                    // the cached request's fields.
                    CThostFtdcInputOrderField inputOrder = new CThostFtdcInputOrderField();
                    inputOrder.SessionID = SessionID;
                    inputOrder.SeatID = SeatID;
                    inputOrder.TradeCode = TradeCode;
                    inputOrder.InstID = request.InstID;
                    inputOrder.BuyOrSell = request.BuyOrSell;
                    inputOrder.Price = request.Price;
                    inputOrder.Amount = request.Amount;
                    inputOrder.MarketID = request.MarketID;
                    inputOrder.OffsetFlag = request.OffsetFlag;
                    inputOrder.OrderRef = request.OrderRef;
                    // Success is reported through OrderNotify pushes, and a rejection through an
                    // InsertOrder error callback.
                    tradeOperator.Order(inputOrder);
                }
                if (code == "CancStHK")
                {
                    CancelInfo cancelInfo = new CancelInfo();
                    cancelInfo.MyReadString(info.infoT);
                    CThostFtdcInputOrderActionField request = new CThostFtdcInputOrderActionField();
                    // The client's orderNo is the exchange's LocalOrderNo and its systemNo is the
                    // OrderRef. Both go into the cancel request.
                    request.LocalOrderNo = cancelInfo.orderNo;
                    request.MarketID = cancelInfo.exchangeCode;
                    request.OrderRef = cancelInfo.systemNo;
                    tradeOperator.Cancel(request);
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// 网络事件反馈
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tradeOperator_NetHandler(object sender, InfoEventHandler e)
        {
            // Runs on the API's callback thread for every reply and push. Each if block handles
            // one InfoType, so any unmatched type is only logged.
            OtherInfo info = e.EventArg;
            // On error, obj2 carries the error record. Otherwise a blank record stands in and
            // packet stays empty.
            bool isError = e.EventArg.IsError;

            //错误信息
            CThostFtdcRspInfoField errorInfo = isError
                 ? (CThostFtdcRspInfoField)e.EventArg.obj2 : new CThostFtdcRspInfoField();

            // Error text sent to the client, made as ErrorID and ErrorMsg joined by a colon, for
            // example "12:msg".
            string packet = isError
                ? errorInfo.ErrorID + ":" + errorInfo.ErrorMsg : "";

            try
            {
                Log.LogManagement.Log("gold_trade", Level.Debug, "CTP respond. function:{0} isLast:{1}",
                    ((TradeInfoType)info.InfoType).ToString(), info.isLast.ToString());

                if (info.InfoType == (int)TradeInfoType.Register)
                {//连接交易成功
                    Log.LogManagement.Log("gold_trade", "register success!");
                    // IsRegister must be true before registerKey is set, because Register returns
                    // the flag right after its wait ends.
                    this.IsRegister = true;
                    registerKey.Set();
                }
                if (info.InfoType == (int)TradeInfoType.Login)
                {//登录应答
                    if (isError)
                    {
                        LoginReturn(DEFAULT_ERROR_RETURN, packet, new CThostFtdcRspUserLoginField());
                        Log.LogManagement.Log("gold_trade", Level.Warn, "login failed! {0}", packet);
                    }
                    else
                    {
                        // The session fields saved here are used later by NewOrderRef, order
                        // inputs, order queries, the logout check and the LoginUser field of
                        // replies.
                        CThostFtdcRspUserLoginField loginRsp = (CThostFtdcRspUserLoginField)info.obj1;
                        LoginUser = loginRsp.AccountID;
                        ClientID = loginRsp.ClientID;
                        SessionID = loginRsp.SessionID;
                        FrontID = loginRsp.FrontID;
                        SeatID = loginRsp.SeatNo;
                        TradeCode = loginRsp.TradeCode;
                        // Seeds the request counter with the clock as a number. For example, a
                        // login at 14:30:22 gives 143022, so the first order ref ends in 143023.
                        RequestID = int.Parse(DateTime.Now.ToString("HHmmss"));
                        // A logout stopped the query thread, so a new login starts it again.
                        if (queryThread == null && queryThreadStart != null)
                        {
                            IsThreadRun = true;
                            queryThread = new Thread(queryThreadStart) { Name = "WELROZO_GOLD_QUERY_THREAD", IsBackground = true };
                            queryThread.Start();
                        }
                        // LoginReturn also sets loginKey, which releases SendMessage's wait.
                        LoginReturn(SUCCESS_RETURN, "", loginRsp);
                        Log.LogManagement.Log("gold_trade", "login success! clientID:{0} sessionID:{1} frontID:{2}",
                            ClientID, SessionID.ToString(), FrontID.ToString());
                    }
                }
                if (info.InfoType == (int)TradeInfoType.LogOut)
                {//登出应答
                    if (isError)
                    {
                        LogOutReturn(DEFAULT_ERROR_RETURN, packet);
                        Log.LogManagement.Log("gold_trade", Level.Warn, "logout failed! {0}", packet);
                    }
                    else
                    {
                        // ClearUserData runs before the reply so the client is told of the logout
                        // only after the session and caches are gone.
                        ClearUserData();
                        LogOutReturn(SUCCESS_RETURN, "");
                        Log.LogManagement.Log("gold_trade", "logout success!");
                    }
                }
                if (info.InfoType == (int)TradeInfoType.QueryInstrument)
                {//查询合约应答
                    if (isError)
                    {
                        QueryInstrumentReturn(DEFAULT_ERROR_RETURN, packet);
                        Log.LogManagement.Log("gold_trade", Level.Warn, "query instrument failed! {0}", packet);
                    }
                    else
                    {
                        CThostFtdcInstrumentField instrument = (CThostFtdcInstrumentField)info.obj1;
                        Log.LogManagement.Log("gold_trade", Level.Debug, "instrument arrived.{0}", instrument);
                        // Records are cached one by one, and the full list is sent only when
                        // isLast marks the final record.
                        SaveInstrument(instrument);

                        // A query with several records thus produces one reply, built from the
                        // whole InstrumentBuffer.
                        if (info.isLast)
                        {
                            QueryInstrumentReturn(SUCCESS_RETURN, "");
                        }
                    }
                }
                if (info.InfoType == (int)TradeInfoType.QueryPosition)
                {//查询持仓应答
                    if (isError)
                    {
                        QueryHoldReturn(DEFAULT_ERROR_RETURN, packet);
                        Log.LogManagement.Log("gold_trade", Level.Warn, "query position failed! {0}", packet);
                    }
                    else
                    {
                        CThostFtdcInvestorPositionField hold = (CThostFtdcInvestorPositionField)info.obj1;
                        Log.LogManagement.Log("gold_trade", Level.Debug, "position arrived.{0}", hold);

                        // Splits the two-sided record into a long-only and a short-only copy. For
                        // example, LongPosiVol 5 and ShortPosiVol 0 give one entry, InstID_Long,
                        // because SaveHold drops the empty short copy.
                        CThostFtdcInvestorPositionField longHold = new CThostFtdcInvestorPositionField();
                        CThostFtdcInvestorPositionField shortHold = new CThostFtdcInvestorPositionField();

                        longHold.ClientID = hold.ClientID;
                        longHold.InstID = hold.InstID;
                        longHold.MarketID = hold.MarketID;
                        longHold.LongPosi = hold.LongPosi;
                        longHold.LongPosiAvgPrice = hold.LongPosiAvgPrice;
                        longHold.LongOpenAvgPrice = hold.LongOpenAvgPrice;
                        longHold.LongPosiFrozen = hold.LongPosiFrozen;
                        longHold.LongPosiVol = hold.LongPosiVol;
                        longHold.TodayLong = hold.TodayLong;
                        longHold.TodayOffsetLong = hold.TodayOffsetLong;
                        longHold.LastLong = hold.LastLong;

                        shortHold.ClientID = hold.ClientID;
                        shortHold.InstID = hold.InstID;
                        shortHold.MarketID = hold.MarketID;
                        shortHold.ShortPosi = hold.ShortPosi;
                        shortHold.ShortPosiAvgPrice = hold.ShortPosiAvgPrice;
                        shortHold.ShortOpenAvgPrice = hold.ShortOpenAvgPrice;
                        shortHold.ShortPosiFrozen = hold.ShortPosiFrozen;
                        shortHold.ShortPosiVol = hold.ShortPosiVol;
                        shortHold.TodayShort = hold.TodayShort;
                        shortHold.TodayOffsetShort = hold.TodayOffsetShort;
                        shortHold.LastShort = hold.LastShort;

                        // HoldBuffer was cleared by the query thread before this query, so after
                        // the last record it holds only sides with open volume.
                        SaveHold(longHold);
                        SaveHold(shortHold);

                        if (info.isLast)
                        {
                            QueryHoldReturn(SUCCESS_RETURN, "");
                        }
                    }
                }
                if (info.InfoType == (int)TradeInfoType.QueryFund)
                {//查询资金应答
                    if (isError)
                    {
                        QueryFundReturn(DEFAULT_ERROR_RETURN, packet);
                        Log.LogManagement.Log("gold_trade", Level.Warn, "query fund failed! {0}", packet);
                    }
                    else
                    {
                        CThostFtdcTradingAccountField fund = (CThostFtdcTradingAccountField)info.obj1;
                        Log.LogManagement.Log("gold_trade", Level.Debug, "fund arrived.{0}", fund);
                        // Each record replaces the entry for its ClientID, and the reply on isLast
                        // lists one account per client.
                        SaveFund(fund);
                        if (info.isLast)
                        {
                            QueryFundReturn(SUCCESS_RETURN, "");
                        }
                    }
                }
                if (info.InfoType == (int)TradeInfoType.QueryOrder)
                {//查询委托应答
                    if (isError)
                    {
                        // An error reply, such as nothing to report, still ends the first query:
                        // the error goes back, and pushes go on.
                        IsSubOrders = true;
                        QueryOrderReturn(DEFAULT_ERROR_RETURN, packet);
                        Log.LogManagement.Log("gold_trade", Level.Warn, "query order failed! {0}", packet);
                    }
                    else
                    {
                        // Query results and later pushes share OrderBuffer, so a push for the same
                        // LocalOrderNo replaces the queried record.
                        CThostFtdcOrderField order = (CThostFtdcOrderField)info.obj1;
                        Log.LogManagement.Log("gold_trade", Level.Debug, "order arrived. {0}", order);
                        SaveOrder(order);

                        if (info.isLast)
                        {
                            // Order pushes are forwarded only after the first order query has
                            // finished, with records or empty. Before that they are just cached.
                            IsSubOrders = true;
                            QueryOrderReturn(SUCCESS_RETURN, "");
                        }
                    }
                }
                if (info.InfoType == (int)TradeInfoType.QueryDeal)
                {//查询成交应答
                    if (isError)
                    {
                        // A trade query error also opens the gate for fill pushes, as the order
                        // branch does.
                        IsSubDeals = true;
                        QueryTradeReturn(DEFAULT_ERROR_RETURN, packet);
                        Log.LogManagement.Log("gold_trade", Level.Warn, "query trade failed! {0}", packet);
                    }
                    else
                    {
                        // A fill already cached under its MatchNo is replaced and logged as a
                        // duplicate.
                        CThostFtdcTradeField deal = (CThostFtdcTradeField)info.obj1;
                        Log.LogManagement.Log("gold_trade", Level.Debug, "trade arrived.{0}", deal);
                        SaveDeal(deal);
                        if (info.isLast)
                        {
                            // Fill pushes are forwarded only after the first trade query has
                            // finished, with records or empty. Before that they are just cached.
                            IsSubDeals = true;
                            QueryTradeReturn(SUCCESS_RETURN, "");
                        }
                    }
                }

                //委托、撤单、成交信息返回
                if (info.InfoType == (int)TradeInfoType.InsertOrder)
                {//录入委托错误
                    if (isError)
                    {
                        // A rejected order has no exchange record, so its request copy is found by
                        // OrderRef. An unknown ref throws KeyNotFoundException, which the outer
                        // catch logs.
                        string orderRef = ((CThostFtdcRspInputOrderField)info.obj1).OrderRef;
                        CThostFtdcOrderField order = GetRequestOrder(orderRef);
                        // Status '9' maps to 7 in GetOrderStatus, so the client sees the rejection
                        // in orderState.
                        order.Status = '9';
                        OrderInsertReturn(DEFAULT_ERROR_RETURN, packet, order);
                        Log.LogManagement.Log("gold_trade", Level.Warn, "insert order failed! {0}", packet);
                    }
                }
                // Cancel results are only logged. The client learns of a cancel from the next
                // order push carrying the cancelled status.
                if (info.InfoType == (int)TradeInfoType.CancelOrder)
                {//撤销委托返回
                    CThostFtdcRspInputOrderActionField order = (CThostFtdcRspInputOrderActionField)info.obj1;
                    Log.LogManagement.Log("gold_trade", Level.Debug, "cancel order return. {0} ", order);
                }
                // Every push is cached, whether or not the client is being sent pushes yet.
                if (info.InfoType == (int)TradeInfoType.OrderNotify)
                {//委托推送
                    CThostFtdcOrderField order = (CThostFtdcOrderField)info.obj1;
                    Log.LogManagement.Log("gold_trade", Level.Debug, "order notify arrived. {0}", order);
                    SaveOrder(order);

                    // After the first order query, each push is forwarded and also queues fund and
                    // position refreshes, because an order can freeze funds or positions.
                    if (IsSubOrders)
                    {
                        OrderNotifyReturn(SUCCESS_RETURN, "", order);
                        DoQueryAsset();
                        DoQueryHold();
                    }
                }
                // Fill pushes follow the same rule, gated by IsSubDeals.
                if (info.InfoType == (int)TradeInfoType.TradeNotify)
                {//成交推送
                    CThostFtdcTradeField deal = (CThostFtdcTradeField)info.obj1;
                    Log.LogManagement.Log("gold_trade", Level.Debug, "deal notify arrived. {0}", deal);
                    SaveDeal(deal);
                    // Repeated pushes queue one fund refresh and one position refresh at most,
                    // since the Do* methods skip a code already pending.
                    if (IsSubDeals)
                    {
                        OnDealNotifyReturn(SUCCESS_RETURN, "", deal);
                        DoQueryAsset();
                        DoQueryHold();
                    }
                }
                // Errors without a matching request are only logged, and nothing goes to the
                // client.
                if (info.InfoType == (int)TradeInfoType.Error)
                {//业务出错
                    Log.LogManagement.Log("gold_trade", Level.Warn, "business error! {0}", packet);
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// 请求资金查询
        /// </summary>
        private void DoQueryAsset()
        {
            // Queues a fund refresh for the query thread unless one is already pending, and no
            // reply is sent from here.
            lock (QueryRequestBuffer)
            {
                NetInfo info = new NetInfo();
                info.code = "AccoStLs";
                if (!QueryRequestBuffer.ContainsKey(info.code)) QueryRequestBuffer.Add(info.code, info);
            }
        }

        /// <summary>
        /// 请求持仓查询
        /// </summary>
        private void DoQueryHold()
        {
            // Same as DoQueryAsset for positions. The query thread passes this request's unset
            // localSystemCode to the position query.
            lock (QueryRequestBuffer)
            {
                NetInfo info = new NetInfo();
                info.code = "HoldStLs";
                if (!QueryRequestBuffer.ContainsKey(info.code)) QueryRequestBuffer.Add(info.code, info);
            }
        }

        /// <summary>
        /// 下单结果反馈
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorMsg"></param>
        /// <param name="order"></param>
        /// <param name="sysID"></param>
        private void OnSystemIDReturn(string errorCode, string errorMsg, OrderInfo order, string sysID, string localNo)
        {
            // Sent right after an order is built, before the API call. infoT holds the client's
            // own order fields.
            NetInfo info = new NetInfo();
            info.code = "SystStHK";
            info.exchangeCode = GetExchangeCode(order.exchangeCode);
            info.errorCode = errorCode;
            info.errorMsg = errorMsg;
            info.clientNo = USER_TYPE;
            // systemCode carries the OrderRef, which the client matches against systemCode in
            // later order, cancel and fill replies.
            info.systemCode = sysID;
            info.localSystemCode = localNo;
            info.infoT = order.MyToString();
            OnMessageReturnInternel(info);
        }

        /// <summary>
        /// 成交通知反馈
        /// </summary>
        /// <param name="deal"></param>
        private void OnDealNotifyReturn(string errorCode, string errorMsg, CThostFtdcTradeField deal)
        {
            //成交
            NetInfo info = new NetInfo();
            // Builds one fill reply from a pushed trade record. localNo is left empty because the
            // client's local number is not kept.
            info.code = "FillStHK";
            info.errorCode = errorCode;
            info.errorMsg = errorMsg;
            info.clientNo = USER_TYPE;
            // The fill's OrderRef links it to the order that made it.
            info.systemCode = deal.OrderRef;
            info.exchangeCode = GetExchangeCode(deal.MarketID);

            // filledTime is MatchTime as given, and no filledDate is set. The fill query reply
            // sets filledDate from MatchDate.
            FilledResponseInfo filled = new FilledResponseInfo()
            {
                userId = LoginUser,
                accountNo = deal.ClientID,
                filledNo = deal.MatchNo,
                orderNo = deal.LocalOrderNo,
                systemNo = deal.OrderRef,
                localNo = "",
                exchangeCode = GetExchangeCode(deal.MarketID),
                code = deal.InstID,
                buySale = GetBuySale(deal.BuyOrSell),
                filledNumber = deal.Volume.ToString(),
                filledPrice = deal.Price.ToString(),
                filledTime = deal.MatchTime.ToString(),
                commsion = deal.Trade_fee.ToString(),
                HTSCode = MISSING_PARAM,
                errorCode = "",
                deliveryDate = MISSING_DATE,
                filledType = MISSING_PARAM,
                orderType = MISSING_PARAM,
                validDate = MISSING_PARAM,
                addReduce = GetAddReduce(deal.OffSetFlag)
            };

            info.infoT = filled.MyToString();
            // Raised on the API callback thread, so subscribers run there.
            this.OnMessageReturnInternel(info);
        }

        /// <summary>
        /// 报单更新通知
        /// </summary>
        /// <param name="order"></param>
        private void OrderNotifyReturn(string errorCode, string errorMsg, CThostFtdcOrderField order)
        {
            //委托-报单
            NetInfo info = new NetInfo();
            // The reply code depends on the order's mapped status. Queued goes out as an OrdeStHK
            // insert reply, AllCancelled as CancStHK and every other status as StatStHK.
            info.errorCode = errorCode;
            info.errorMsg = errorMsg;
            info.clientNo = USER_TYPE;
            info.systemCode = order.OrderRef;
            info.exchangeCode = GetExchangeCode(order.MarketID);

            // GetOrderStatus turns the API status character into the client's number, for example
            // '3' to 2.
            int status = GetOrderStatus(order.Status);
            if (status == (int)OrderStatus.Queued)
            {//委托
                // A queued order is reported by OrderInsertReturn, which builds its own message.
                // The NetInfo prepared above is not sent in this case.
                OrderInsertReturn(SUCCESS_RETURN, "", order);
            }
            else if (status == (int)OrderStatus.AllCancelled)
            {//撤单
                // The cancel reply reports MatchQty as filled and CancelQty as cancelled, so a
                // partial fill followed by a cancel shows both.
                info.code = "CancStHK";
                CancelResponseInfo cancel = new CancelResponseInfo()
                {
                    userId = LoginUser,
                    accountNo = order.ClientID,
                    systemNo = order.OrderRef,
                    orderNo = order.LocalOrderNo,
                    cancelNo = "",
                    exchangeCode = GetExchangeCode(order.MarketID),
                    code = order.InstID,
                    buySale = GetBuySale(order.BuyOrSell),
                    orderNumber = order.Amount.ToString(),
                    orderPrice = order.Price.ToString(),
                    filledNumber = order.MatchQty.ToString(),
                    cancelNumber = order.CancelQty.ToString(),
                    tradeType = MISSING_PARAM,
                    priceType = "1",
                    htsType = MISSING_PARAM,
                    errorCode = info.errorCode,
                    FIsRiskOrder = "",
                };
                info.infoT = cancel.MyToString();
                OnMessageReturnInternel(info);
            }
            else
            {
                info.code = "StatStHK";
                // filledAdvPrice is averaged from the cached fills of this OrderRef, so fills that
                // have not arrived yet are not counted.
                OrderStatusInfo statusInfo = new OrderStatusInfo()
                {
                    exchangeNo = GetExchangeCode(order.MarketID),
                    contractNo = order.InstID,
                    orderNo = order.LocalOrderNo,
                    orderNumber = order.Amount,
                    filledNumber = order.MatchQty,
                    filledAdvPrice = (decimal)CountDealAvgPrice(order.OrderRef),
                    buyHoldNumber = 0,
                    buyHoldOpenPrice = 0.0M,
                    buyHoldPrice = 0.0M,
                    saleHoldNumber = 0,
                    saleHoldOpenPrice = 0.0M,
                    saleHoldPrice = 0.0M,
                    isCanceled = "0",
                    filledTotalFee = 0.0M,
                    status = GetOrderStatus(order.Status),
                    accountNo = order.ClientID,
                    holdType = MISSING_PARAM,
                    holdMarginBuy = 0.0M,
                    holdMarginSale = 0.0M,
                    currPrice = 0.0M,
                    floatProfit = 0.0M
                };
                info.infoT = statusInfo.MyToString();
                this.OnMessageReturnInternel(info);
            }
        }

        /// <summary>
        /// 报盘反馈
        /// </summary>
        /// <param name="order"></param>
        private void OrderInsertReturn(string errorCode, string errorMsg, CThostFtdcOrderField order)
        {
            // Also used for error replies, with the request copy from OrderRequestBuffer. There,
            // EntrustTime and LocalOrderNo come from the request copy, which sets neither.
            NetInfo info = new NetInfo();
            info.code = "OrdeStHK";
            info.errorCode = errorCode;
            info.errorMsg = errorMsg;
            info.clientNo = USER_TYPE;
            info.systemCode = order.OrderRef;
            info.exchangeCode = GetExchangeCode(order.MarketID);
            // orderDate and orderTime are split from EntrustTime by DateTime.Parse, which throws
            // on text it cannot read. The outer handler then logs the exception and no reply is
            // sent.
            OrderResponseInfo response = new OrderResponseInfo()
            {
                userId = LoginUser,
                acceptType = order.ClientID,
                systemNo = order.OrderRef,
                localNo = "",
                orderNo = order.LocalOrderNo,
                orderMethod = MISSING_PARAM,
                exchangeCode = GetExchangeCode(order.MarketID),
                code = order.InstID,
                buySale = GetBuySale(order.BuyOrSell),
                orderNumber = order.Amount.ToString(),
                orderPrice = order.Price.ToString(),
                filledNumber = order.MatchQty.ToString(),
                filledPrice = "",
                priceType = "1",
                htsType = MISSING_PARAM,
                orderDate = string.IsNullOrEmpty(order.EntrustTime) ? "" : DateTime.Parse(order.EntrustTime).ToString("yyyy-MM-dd"),
                orderTime = string.IsNullOrEmpty(order.EntrustTime) ? "" : DateTime.Parse(order.EntrustTime).ToString("HH:mm:ss"),
                errorCode = "",
                orderState = GetOrderStatus(order.Status).ToString(),
                FIsRiskOrder = MISSING_PARAM,
                cancelUserId = "",
                triggerPrice = MISSING_PARAM,
                validDate = MISSING_PARAM,
                addReduce = GetAddReduce(order.OffsetFlag),
                strategyId = MISSING_PARAM,
                cancelTime = "",
                MaxShow = MISSING_PARAM,
                MinQty = MISSING_PARAM
            };
            // The fields are serialised by the record's MyToString into infoT.
            info.infoT = response.MyToString();
            this.OnMessageReturnInternel(info);
        }

        /// <summary>
        /// 委托查询应答
        /// </summary>
        private void QueryOrderReturn(string errorCode, string errorMsg)
        {
            // Builds one reply listing every cached order, not only those from the latest query.
            NetInfo info = new NetInfo();
            info.code = "OrdeStLs";
            info.errorCode = errorCode;
            info.errorMsg = errorMsg;
            info.clientNo = USER_TYPE;
            List<NetParent> list = new List<NetParent>();
            // CountDealAvgPrice locks DealBuffer while OrderBuffer is held here, so the two are
            // always taken in the order OrderBuffer then DealBuffer.
            lock (OrderBuffer)
            {
                OrderBuffer.Values.ToList().ForEach(o =>
                {
                    // Fully and partly cancelled orders both report the logged-in user as
                    // canceller and the order's CancelTime.
                    bool isCancelled = GetOrderStatus(o.Status) == (int)OrderStatus.AllCancelled
                        || GetOrderStatus(o.Status) == (int)OrderStatus.PartCancelled;
                    list.Add(new OrderResponseInfo()
                    {
                        userId = LoginUser,
                        acceptType = o.ClientID,
                        systemNo = o.OrderRef,
                        localNo = "",
                        orderNo = o.LocalOrderNo,
                        orderMethod = MISSING_PARAM,
                        exchangeCode = GetExchangeCode(o.MarketID),
                        code = o.InstID,
                        buySale = GetBuySale(o.BuyOrSell),
                        orderNumber = o.Amount.ToString(),
                        orderPrice = o.Price.ToString(),
                        filledNumber = o.MatchQty.ToString(),
                        filledPrice = CountDealAvgPrice(o.OrderRef).ToString(),
                        priceType = "1",
                        htsType = MISSING_PARAM,
                        orderDate = string.IsNullOrEmpty(o.EntrustTime) ? "" : DateTime.Parse(o.EntrustTime).ToString("yyyy-MM-dd"),
                        orderTime = string.IsNullOrEmpty(o.EntrustTime) ? "" : DateTime.Parse(o.EntrustTime).ToString("HH:mm:ss"),
                        errorCode = "",
                        orderState = GetOrderStatus(o.Status).ToString(),
                        FIsRiskOrder = "",
                        cancelUserId = isCancelled ? LoginUser : "",
                        triggerPrice = MISSING_PARAM,
                        validDate = MISSING_PARAM,
                        addReduce = GetAddReduce(o.OffsetFlag),
                        strategyId = MISSING_PARAM,
                        cancelTime = isCancelled ? o.CancelTime : "",
                        MaxShow = MISSING_PARAM,
                        MinQty = MISSING_PARAM
                    });
                });
            }
            // The list is joined into one infoT string by ObjectListToString.
            info.infoT = CommonFunction.ObjectListToString(list);
            OnMessageReturnInternel(info);
        }

        /// <summary>
        /// 成交查询应答
        /// </summary>
        private void QueryTradeReturn(string errorCode, string errorMsg)
        {
            // Lists every cached fill. An empty buffer gives an empty list with the given error
            // code.
            NetInfo info = new NetInfo();
            info.code = "FillStLs";
            info.errorCode = errorCode;
            info.errorMsg = errorMsg;
            info.clientNo = USER_TYPE;
            List<NetParent> list = new List<NetParent>();
            lock (DealBuffer)
            {
                DealBuffer.Values.ToList().ForEach(raw =>
                {
                    // MatchDate is padded to eight digits and parsed as yyyyMMdd. A value with
                    // fewer than eight digits gains leading zeros, and a value that is not a valid
                    // date throws.
                    list.Add(new FilledResponseInfo()
                    {
                        userId = LoginUser,
                        accountNo = raw.ClientID,
                        filledNo = raw.MatchNo,
                        orderNo = raw.LocalOrderNo,
                        systemNo = raw.OrderRef,
                        localNo = "",
                        exchangeCode = GetExchangeCode(raw.MarketID),
                        code = raw.InstID,
                        buySale = GetBuySale(raw.BuyOrSell),
                        filledNumber = raw.Volume.ToString(),
                        filledPrice = raw.Price.ToString(),
                        filledDate = DateTime.ParseExact(raw.MatchDate.ToString().PadLeft(8, '0'), "yyyyMMdd", null).ToString("yyyy-MM-dd"),
                        filledTime = raw.MatchTime,
                        commsion = raw.Trade_fee.ToString(),
                        HTSCode = MISSING_PARAM,
                        errorCode = "",
                        deliveryDate = MISSING_DATE,
                        filledType = MISSING_PARAM,
                        orderType = raw.Order_flag.ToString(),
                        validDate = MISSING_PARAM,
                        addReduce = GetAddReduce(raw.OffSetFlag)
                    });
                });
            }
            info.infoT = CommonFunction.ObjectListToString(list);
            OnMessageReturnInternel(info);
        }

        /// <summary>
        /// 请求资金应答
        /// </summary>
        private void QueryFundReturn(string errorCode, string errorMsg)
        {
            // Lists one account record per cached ClientID, with exchange code MarketName alone.
            NetInfo info = new NetInfo();
            info.code = "AccoStLs";
            info.errorCode = errorCode;
            info.errorMsg = errorMsg;
            info.clientNo = USER_TYPE;
            info.exchangeCode = GetExchangeCode("");
            List<NetParent> list = new List<NetParent>();
            lock (FundBuffer)
            {
                FundBuffer.Values.ToList().ForEach(raw =>
                {
                    // Fields the API lacks are sent as zero strings or zero decimals.
                    AccountResponseInfo response = new AccountResponseInfo()
                    {
                        userId = LoginUser,
                        accountNo = raw.ClientID,
                        oldCanUse = "0.0",
                        oldBalance = "0.0",
                        oldAmount = "0.0",
                        inMoney = raw.TodayIn.ToString(),
                        outMoney = raw.TodayOut.ToString(),
                        todayCanUse = raw.AvailCap.ToString(),
                        todayBalance = "0.0",
                        todayAmount = "0.0",
                        freezenMoney = raw.TotalFrozen.ToString(),
                        margin = (raw.PosiMargin + raw.StorageMargin + raw.PickUpMargin + raw.MiddleMargin).ToString(),
                        commission = raw.TotalFee.ToString(),
                        floatingProfit = "0.0",
                        netProfit = "0.0",
                        profitRate = "0.0",
                        riskRate = "0.0",
                        unexpiredProfit = 0.0M,
                        currencyNo = GetCurrencyCode(),
                        currencyRate = 1.0M,
                        unaccountProfit = 0.0M,
                        keepDeposit = 0.0M,
                        royalty = 0.0M,
                        credit = 0.0M,
                        FAddCapital = 0.0M,
                        FIniEquity = 0.0M,
                        FMortgageMoney = 0.0M,
                        MarginLimit = 0.0M,
                        BorrowValue = 0.0M,
                        T1 = 0.0M,
                        T2 = 0.0M,
                        T3 = 0.0M,
                        TN = 0.0M,
                        tradeLimit = 0.0M
                    };
                    list.Add(response);
                });
            }
            info.infoT = CommonFunction.ObjectListToString(list);
            OnMessageReturnInternel(info);
        }

        /// <summary>
        /// 请求当前持仓
        /// </summary>
        private void QueryHoldReturn(string errorCode, string errorMsg)
        {
            // Lists every cached position side, with exchange code MarketName alone.
            NetInfo info = new NetInfo();
            info.code = "HoldStLs";
            info.errorCode = errorCode;
            info.errorMsg = errorMsg;
            info.clientNo = USER_TYPE;
            info.exchangeCode = GetExchangeCode("");
            List<NetParent> list = new List<NetParent>();
            lock (HoldBuffer)
            {
                HoldBuffer.Values.ToList().ForEach(raw =>
                {
                    // Each cached entry holds one side, so no short volume marks a long entry.
                    // FDirect is then "1" for long and "2" for short.
                    bool isLong = raw.ShortPosiVol == 0;
                    // The totals use both sides' fields. On a one-sided entry, the other side's
                    // fields are left at their defaults.
                    list.Add(new HoldResponseInfoStock()
                    {
                        FClientNo = ClientID,
                        FExchangeNo = GetExchangeCode(raw.MarketID),
                        FCommodityNo = raw.InstID,
                        FDirect = isLong ? "1" : "2",
                        FHoldPrice = (decimal)(isLong ? raw.LongPosiAvgPrice : raw.ShortPosiAvgPrice),
                        FCanTradeVol = isLong ? raw.LongPosi : raw.ShortPosi,
                        FTodayBuyVol = raw.TodayLong,
                        FTodaySaleVol = raw.TodayShort,
                        FHoldVol = isLong ? raw.LongPosiVol : raw.ShortPosiVol,
                        FFrozenVol = isLong ? raw.LongPosiFrozen : raw.ShortPosiFrozen,
                        FTotalBuyMoney = (decimal)(raw.LongPosiVol * raw.LongPosiAvgPrice),
                        FTotalSellMoney = (decimal)(raw.ShortPosiVol * raw.ShortPosiAvgPrice),
                        FTotalBuyVol = raw.LongPosiVol,
                        FTotalSellVol = raw.ShortPosiVol,
                        FOpenDate = MISSING_DATE,
                        FFlatProfit = 0.0M,
                        FHkexT1 = 0,
                        FHkexT2 = 0,
                        FHkexT3 = 0,
                        FSettledVol = 0,
                        FUnsettleVol = 0
                    });
                });
            }
            info.infoT = CommonFunction.ObjectListToString(list);
            OnMessageReturnInternel(info);
        }

        /// <summary>
        /// 请求合约信息
        /// </summary>
        private void QueryInstrumentReturn(string errorCode, string errorMsg)
        {
            // Lists every cached instrument under MarketName, with the instrument's own MarketID
            // as FExchange2.
            NetInfo info = new NetInfo();
            info.code = "ContStLs";
            info.errorCode = errorCode;
            info.errorMsg = errorMsg;
            info.clientNo = USER_TYPE;
            List<NetParent> list = new List<NetParent>();
            lock (InstrumentBuffer)
            {
                InstrumentBuffer.Values.ToList().ForEach(raw =>
                {
                    // The lot size comes from Unit, and both tick fields are derived from Tick.
                    ContractStockHK instrument = new ContractStockHK()
                    {
                        FExchangeNo = this.MarketName,
                        FExchange2 = raw.MarketID,
                        FCommodityNo = raw.InstID,
                        FCommodityName = raw.Name,
                        FCurrencyNo = GetCurrencyCode(),
                        FCurrencyName = GetCurrencyName(),
                        FLotSize = raw.Unit.ToString(),
                        FLowerTick = (int)(raw.Tick * Math.Pow(10, raw.Tick.Follow())),
                        FDotNum = raw.Tick.Follow(),
                        FUpperTick = (decimal)raw.Tick
                    };
                    list.Add(instrument);
                });
            }
            info.infoT = CommonFunction.ObjectListToString(list);
            OnMessageReturnInternel(info);
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorMsg"></param>
        private void LogOutReturn(string errorCode, string errorMsg)
        {
            // The logout reply carries no data, only the result code.
            NetInfo info = new NetInfo();
            info.code = "LOGOUTHK1";
            info.errorCode = errorCode;
            info.errorMsg = errorMsg;
            info.clientNo = USER_TYPE;
            this.OnMessageReturnInternel(info);
        }

        /// <summary>
        /// 登录返回
        /// </summary>
        private void LoginReturn(string errorCode, string errorMsg, CThostFtdcRspUserLoginField loginField)
        {
            // Builds the login reply and then releases SendMessage's wait. On failure or timeout,
            // the blank login record gives empty user fields.
            NetInfo info = new NetInfo();
            info.code = "LOGINHK1";
            info.errorMsg = errorMsg;
            info.errorCode = errorCode;
            info.clientNo = USER_TYPE;

            List<NetParent> list = new List<NetParent>();
            // The reply holds one LoginResponseInfo, serialised as a one-item list.
            list.Add(new LoginResponseInfo()
            {
                userId = loginField.AccountID,
                userName = loginField.clientName,
                userType = USER_TYPE,
                loginPwd = loginField.Password,
                accountNo = loginField.ClientID,
                tradePwd = MISSING_PARAM,
                isSimulation = "1",
                frontendIp = this.FrontIP,
                frontendPort = this.FrontPort.ToString(),
                FCurrencyNo = GetCurrencyCode(),
                FState = "U"
            });
            info.infoT = CommonFunction.ObjectListToString(list);
            // Set before the event is raised, so SendMessage's wait ends even if a subscriber
            // blocks or throws.
            loginKey.Set();
            this.OnMessageReturnInternel(info);
        }

        /// <summary>
        /// 保存合约
        /// </summary>
        /// <param name="instrument"></param>
        private void SaveInstrument(CThostFtdcInstrumentField instrument)
        {
            // Keyed by InstID. A repeated instrument replaces the cached one and logs a warning.
            string key = instrument.InstID;
            lock (InstrumentBuffer)
            {
                if (!InstrumentBuffer.ContainsKey(key))
                    InstrumentBuffer.Add(key, instrument);
                else
                {
                    Log.LogManagement.Log("gold_trade", Level.Warn, "duplicate instrument! id:{0}", instrument.InstID);
                    InstrumentBuffer[key] = instrument;
                }
            }
        }

        /// <summary>
        /// 保存持仓
        /// </summary>
        /// <param name="hold"></param>
        private void SaveHold(CThostFtdcInvestorPositionField hold)
        {
            // Drops records with no volume on either side. This is how the empty copy from the
            // split in the position callback is discarded.
            if (hold.LongPosiVol == 0 && hold.ShortPosiVol == 0)
            {
                Log.LogManagement.Log("gold_trade", Level.Warn, "useless position data. id:{0}", hold.InstID);
                return;
            }
            // A record with long volume is filed as Long, otherwise as Short. For example,
            // instrument X with LongPosiVol 2 is stored under "X_Long".
            string direction = hold.LongPosiVol > 0
                ? PositionDirection.Long.ToString() : PositionDirection.Short.ToString();
            string key = hold.InstID + "_" + direction;
            lock (HoldBuffer)
            {
                if (!HoldBuffer.ContainsKey(key)) HoldBuffer.Add(key, hold);
                else HoldBuffer[key] = hold;
            }
        }

        /// <summary>
        /// 取出持仓数据
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        private CThostFtdcInvestorPositionField GetHold(string instrument, PositionDirection direction)
        {
            // Builds the same key as SaveHold. A missing side returns a new empty record rather
            // than null, so callers see zero volumes.
            string key = instrument + "_" + direction.ToString();
            lock (HoldBuffer)
            {
                if (!HoldBuffer.ContainsKey(key)) return new CThostFtdcInvestorPositionField();
                return HoldBuffer[key];
            }
        }

        /// <summary>
        /// 保存请求委托单
        /// </summary>
        /// <param name="order"></param>
        private void SaveRequestOrder(CThostFtdcOrderField order)
        {
            // Uses Add, so a repeated OrderRef throws ArgumentException. Refs must stay unique for
            // the life of the session, and this buffer is not cleared at logout.
            string key = order.OrderRef;
            lock (OrderRequestBuffer) OrderRequestBuffer.Add(key, order);
        }

        /// <summary>
        /// 保存委托
        /// </summary>
        /// <param name="order"></param>
        private void SaveOrder(CThostFtdcOrderField order)
        {
            // Keyed by LocalOrderNo. Each push or query record replaces the previous state of that
            // order.
            string key = order.LocalOrderNo;
            lock (OrderBuffer)
            {
                if (!OrderBuffer.ContainsKey(key))
                    OrderBuffer.Add(key, order);
                else OrderBuffer[key] = order;
            }
        }

        /// <summary>
        /// 保存成交
        /// </summary>
        /// <param name="deal"></param>
        private void SaveDeal(CThostFtdcTradeField deal)
        {
            // Replaces a repeated MatchNo after logging it, so a fill is counted once in
            // CountDealAvgPrice.
            string key = deal.MatchNo;
            lock (DealBuffer)
            {
                if (!DealBuffer.ContainsKey(key))
                    DealBuffer.Add(key, deal);
                else
                {
                    Log.LogManagement.Log("gold_trade", Level.Warn,
                        "duplicate deal! instrument:{0} dealNo:{1}",
                        deal.InstID, deal.MatchNo);
                    DealBuffer[key] = deal;
                }
            }
        }

        /// <summary>
        /// 保存资金
        /// </summary>
        /// <param name="fund"></param>
        private void SaveFund(CThostFtdcTradingAccountField fund)
        {
            // A newer record for the same ClientID replaces the older one.
            string key = fund.ClientID;
            lock (FundBuffer)
            {
                if (!FundBuffer.ContainsKey(key)) FundBuffer.Add(key, fund);
                else FundBuffer[key] = fund;
            }
        }

        /// <summary>
        /// 取出委托
        /// </summary>
        /// <param name="orderRef"></param>
        /// <returns></returns>
        private CThostFtdcOrderField GetRequestOrder(string orderRef)
        {
            // Throws KeyNotFoundException when no order was sent with this ref.
            lock (OrderRequestBuffer)
                return this.OrderRequestBuffer[orderRef];
        }

        /// <summary>
        /// 取出委托
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        private CThostFtdcOrderField GetOrder(string orderNo)
        {
            // Looks up an exchange order by LocalOrderNo, and throws KeyNotFoundException when
            // none is cached.
            lock (OrderBuffer)
                return this.OrderBuffer[orderNo];
        }

        /// <summary>
        /// 按照委托单号计算平均成交价
        /// </summary>
        /// <param name="orderRef"></param>
        /// <returns></returns>
        private double CountDealAvgPrice(string orderRef)
        {
            // Computes a volume-weighted average fill price for one OrderRef.
            lock (DealBuffer)
            {
                // The query runs twice, once per Sum, and both passes run inside the lock.
                var dealList = DealBuffer.Values.Where(d => d.OrderRef == orderRef);
                double weightedSum = dealList.Sum(d => d.Price * d.Volume);
                int totalWeight = dealList.Sum(d => d.Volume);
                // Returns 0 when no fill matches. For example, fills of 10 at 100 and 30 at 104
                // give (1000 + 3120) / 40 = 103.
                return totalWeight == 0 ? 0 : weightedSum / totalWeight;
            }
        }

        //常量映射相关

        /// <summary>
        /// 获取币种代码
        /// </summary>
        /// <returns></returns>
        private string GetCurrencyCode()
        {
            // The currency code is fixed, and accounts, instruments and the login reply all use
            // this value.
            return "RMB";
        }

        /// <summary>
        /// 获取币种名称
        /// </summary>
        /// <returns></returns>
        private string GetCurrencyName()
        {
            return "人民币";
        }

        /// <summary>
        /// 获取交易所标志
        /// </summary>
        /// <returns></returns>
        private string GetExchangeCode(string instrumentType = "")
        {
            // An empty or null id gives MarketName alone. Any other id is joined with "_", so "X"
            // becomes MarketName + "_X".
            if (string.IsNullOrEmpty(instrumentType))
                return this.MarketName;
            else
                return this.MarketName + "_" + instrumentType;
        }

        /// <summary>
        /// 获取委托单状态
        /// </summary>
        /// <param name="statusSign"></param>
        /// <returns></returns>
        private int GetOrderStatus(char statusSign)
        {
            // Maps API status characters to client status numbers. '1' and '2' give 1, '3' and '8'
            // give 2, '4', 'A', 'B' and 'C' give 6, '5' gives 4, '6' gives 3, '7' gives 5 and '9'
            // gives 7. Any other character gives 0.
            if (statusSign == '1')
                return 1;
            else if (statusSign == '2')
                return 1;
            else if (statusSign == '3')
                return 2;
            else if (statusSign == '4')
                return 6;
            else if (statusSign == '5')
                return 4;
            else if (statusSign == '6')
                return 3;
            else if (statusSign == '7')
                return 5;
            else if (statusSign == '8')
                return 2;
            else if (statusSign == '9')
                return 7;
            else if (statusSign == 'A'
                || statusSign == 'B'
                || statusSign == 'C')
                return 6;
            else
                return 0;
        }

        /// <summary>
        /// BUY gives "1", SALE gives "2" and any other character gives an empty string.
        /// </summary>
        private string GetBuySale(char buyOrSell)
        {
            if (buyOrSell == BUY) return "1";
            else if (buyOrSell == SALE) return "2";
            else return "";
        }

        /// <summary>
        /// Inverse of GetBuySale for outgoing orders. Unknown text throws rather than sending an
        /// order with no direction.
        /// </summary>
        private char GetInsertBuySale(string buySale)
        {
            if (buySale == "1") return BUY;
            else if (buySale == "2") return SALE;
            else throw new ArgumentException("unknown buySale:" + buySale);
        }

        /// <summary>
        /// OFFSET_OPEN gives "1", OFFSET_CLOSE gives "2" and anything else gives an empty string.
        /// </summary>
        private string GetAddReduce(char offSetFlag)
        {
            if (offSetFlag == OFFSET_OPEN) return "1";
            else if (offSetFlag == OFFSET_CLOSE) return "2";
            else return "";
        }

        /// <summary>
        /// 根据持仓判断开平
        /// </summary>
        /// <param name="addReduce">加减仓1=增,2=减</param>
        /// <param name="instrument"></param>
        /// <param name="buySale"></param>
        /// <returns></returns>
        private char GetInsertAddReduce(string addReduce, string instrument, string buySale)
        {
            // For "0", the offset depends on the cached position opposite to the order. If one
            // exists, the order closes it, otherwise it opens. A buy of X with 3 short lots cached
            // becomes a close, and with none, an open.
            if (addReduce == "0")
            {
                PositionDirection direction = PositionDirection.UnKnow;
                // A buy can close only a short position and a sale only a long one, so the
                // opposite side is looked up.
                if (buySale == "1") direction = PositionDirection.Short;
                if (buySale == "2") direction = PositionDirection.Long;
                if (direction == PositionDirection.UnKnow)
                    throw new ArgumentException("unknown buySale:" + buySale);
                CThostFtdcInvestorPositionField position = GetHold(instrument, direction);
                // Each cached entry holds one side, so whichever volume is nonzero is that side's
                // volume. An empty record from GetHold gives 0 and hence an open.
                int volume = position.LongPosiVol == 0 ? position.ShortPosiVol : position.LongPosiVol;
                if (volume > 0) return OFFSET_CLOSE;
                else return OFFSET_OPEN;
            }
            else if (addReduce == "1") return OFFSET_OPEN;
            else if (addReduce == "2") return OFFSET_CLOSE;
            else throw new ArgumentException("unknow addReduce:" + addReduce);
        }

        /// <summary>
        /// 清除退出数据
        /// </summary>
        private void ClearUserData()
        {
            // Resets the session identity, so later order refs and order queries run with empty
            // ids until the next login.
            LoginUser = string.Empty;
            ClientID = string.Empty;
            SeatID = string.Empty;
            TradeCode = string.Empty;
            FrontID = 0;
            SessionID = 0;
            //缓存数据清除
            lock (InstrumentBuffer) InstrumentBuffer.Clear();
            // The order request copies in OrderRequestBuffer are left in place.
            lock (DealBuffer) DealBuffer.Clear();
            lock (HoldBuffer) HoldBuffer.Clear();
            lock (OrderBuffer) OrderBuffer.Clear();
            lock (FundBuffer) FundBuffer.Clear();
            //订阅标记
            IsLogin = false;
            // Pushes after the next login are held back again until its first order and trade
            // queries end.
            IsSubDeals = false;
            IsSubOrders = false;
            //线程停止
            IsThreadRun = false;
            // A null queryThread both ends the running loop and lets the next successful login
            // start a new thread.
            queryThread = null;
            // Pending refreshes are dropped so the next session does not run the old session's
            // queries.
            lock (QueryRequestBuffer) QueryRequestBuffer.Clear();
        }

        /// <summary>
        /// 产生请求Id
        /// </summary>
        /// <returns></returns>
        private int NewRequestID()
        {
            // Interlocked makes concurrent callers get distinct values. The counter is seeded from
            // the clock at each login.
            return Interlocked.Increment(ref RequestID);
        }
        /// <summary>
        /// Builds an order ref from FrontID, SessionID and the next request id, joined as decimal
        /// text. For example, 3, 12345 and 143023 give "312345143023".
        /// </summary>
        private string NewOrderRef()
        {
            // Refs longer than 19 characters keep only their first 19, so the request id's last
            // digits are cut off.
            int MAX_ORDER_LENGTH = 19;
            string orderRef = this.FrontID.ToString() + this.SessionID.ToString() + this.NewRequestID().ToString();
            if (orderRef.Length > MAX_ORDER_LENGTH)
            {
                Log.LogManagement.Log("gold_trade", Level.Warn,
                    "orderRef:[{0}] was over {1}.", orderRef, MAX_ORDER_LENGTH.ToString());
                orderRef = orderRef.Substring(0, MAX_ORDER_LENGTH);//avoid over MAX_ORDER_LENGTH 
            }
            return orderRef;
        }

        /// <summary>
        /// Logs an exception's message and stack trace at error level, and the caller carries on.
        /// </summary>
        private void LogException(Exception ex)
        {
            Log.LogManagement.Log("gold_market", Level.Error, "error! {0}\r\n\t{1}", ex.Message, ex.StackTrace);
        }

        #endregion
    }
}
