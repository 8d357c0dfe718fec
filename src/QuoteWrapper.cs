/*
 * Wraps the market-data library. Connect, login and subscribe requests go to one library object,
 * and that object's callbacks become four events. The single handler registered in the constructor
 * branches on the callback's info type and pulls the response and error records out of the event
 * argument. It then raises the matching event. Incoming depth quotes are flattened into a
 * MarketInfo, serialized with MyToString and delivered as a NetInfo whose code is "QUOTE". Connect
 * runs on a thread-pool worker, while Login and SubMarket call the library on the caller's thread
 * and get their results later through the handler.
 */
using System;
using CommonClassLib;
using ShZdKsGoldCommon;
using ShZdKsGoldMApi;
using Log = CommonClassLib.Log.LogManagement;

namespace ZensaTix
{
    public class QuoteWrapper : IDisposable
    {
        #region 成员变量
        /// <summary>
        /// Written into clientNo of every quote message the handler builds.
        /// </summary>
        private const string USER_TYPE = "5";

        /// <summary>
        /// Prefix for every exchange code built by GetExchangeCode.
        /// </summary>
        private string MarketName = "SGE";

        protected ShZdKsGoldMarketLib marketOperator;

        /// <summary>
        /// Set after each library call that returns without an exception in Connect, Login and
        /// SubMarket.
        /// </summary>
        protected MarketInfoType lastOperateInfoType;

        /// <summary>
        /// Shared by the callback thread and the Connect worker. Both read and set it under
        /// lock(this), so only one of them raises OnConnected after each connect attempt.
        /// </summary>
        protected bool IsConnect = false;

        protected bool IsLogin = false;

        #endregion

        #region 属性
        public string IP { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// 交易员名称
        /// </summary>
        protected string ClientName { get; set; }
        /// <summary>
        /// 交易编码
        /// </summary>
        protected string ClientID { get; set; }
        /// <summary>
        /// 带入系统编号
        /// </summary>
        protected int SessionID { get; set; }
        /// <summary>
        /// 后台系统编号
        /// </summary>
        protected int FrontID { get; set; }
        #endregion

        #region 事件

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check even
        /// before any subscriber attaches.
        /// </summary>
        public event Action<bool, string> OnConnected = (IsSuccess, errorInfo) => { };
        public event Action<bool, string> OnLoginResultArrived = (IsSuccess, errorInfo) => { };
        public event Action<bool, string> OnSubMarketResultArrived = (IsSuccess, errorInfo) => { };
        public event Action<NetInfo> OnQuoteArrived = (info) => { };

        #endregion

        public QuoteWrapper(string serverIp = "192.168.20.78", int serverPort = 47961)
        {
            IP = serverIp;
            Port = serverPort;
            marketOperator = new ShZdKsGoldMarketLib();
            // Attached once, before any request can be made, so callbacks from the first Connect
            // reach the handler.
            marketOperator.MInfohander += new ShZdKsGoldMarketLib.MInfoEventHandler(marketOperator_MInfohander);
        }

        void marketOperator_MInfohander(object sender, InfoEventHandler e)
        {
            OtherInfo otherInfo = e.EventArg;
            var hasError = e.EventArg.IsError;
            // When IsError is set, obj2 is cast to the error record and the text becomes
            // "ErrorID:ErrorMsg", for example ID 3 with message "x" gives "3:x". Otherwise the
            // cast is skipped and the text is empty. An obj2 of another type throws
            // InvalidCastException here, before any branch runs.
            var respond_info = hasError ? (CThostFtdcRspInfoField)e.EventArg.obj2 : default(CThostFtdcRspInfoField);
            string errorInfo = hasError ? respond_info.ErrorID + ":" + respond_info.ErrorMsg : "";
            // The info type is cast to MarketInfoType only for the log text. The branches below
            // compare the raw int.
            Log.Log("gold_trade", Log.Level.DEBUG, "CTP respond. function:{0} isLast:{1}", ((MarketInfoType)otherInfo.InfoType).ToString(), otherInfo.isLast.ToString());

            #region 连接
            // Connection reply: sets the flag and raises OnConnected, unless Connect already has.
            if (otherInfo.InfoType == (int)MarketInfoType.Connect)
            {
                try
                {
                    bool raised;
                    // The read and the set happen in one locked step. Whichever of this callback
                    // and the Connect worker gets there first raises the event, and the other then
                    // sees true.
                    lock (this) { raised = IsConnect; IsConnect = true; }
                    if (!raised) OnConnected(true, string.Empty);
                    Log.Log("gold_market", Log.Level.DEBUG, "connect return.");
                }
                catch (Exception ex) { LogException(ex); }
            }
            #endregion

            #region 登录
            if (otherInfo.InfoType == (int)MarketInfoType.Login)
            {
                // On error the stored login values keep whatever they held before. Only the event
                // and the log report the failure.
                if (hasError)
                {
                    OnLoginResultArrived(false, errorInfo);        // 将错误信息传出去，让客户端显示登录失败                  
                    Log.Log("gold_market", Log.Level.ERROR, "login failed! {0}", errorInfo);
                }
                else
                {
                    try             // 登录返回，但是服务器并没有返回错误信息  **************************************
                    {
                        // obj1 carries the login record only on success. Front, session and client
                        // values are stored before the event fires, so they are set by the time
                        // subscribers run.
                        var info = (CThostFtdcRspUserLoginField)e.EventArg.obj1;
                        this.FrontID = info.FrontID;
                        this.SessionID = info.SessionID;
                        this.ClientName = info.clientName;
                        this.ClientID = info.ClientID;
                        OnLoginResultArrived(true, string.Empty);
                        Log.Log("gold_market", Log.Level.DEBUG, "login success! ");

                    }
                    catch (Exception ex) { LogException(ex); }
                }
            }
            #endregion

            #region 查询出入金
            if (otherInfo.InfoType == 4) // queryMoney
            {
            }
            #endregion

            #region 行情
            if (otherInfo.InfoType == (int)MarketInfoType.MarketNotify)
            {
                try
                {
                    CThostFtdcDepthMarketDataField field = (CThostFtdcDepthMarketDataField)e.EventArg.obj1;
                    Log.Log("gold_market", Log.Level.DEBUG, "quote arrived. {0}", field);
                    // Every field is converted with a parameterless ToString. For floating-point
                    // fields the text follows the current culture's number format.
                    MarketInfo marketInfo =  new MarketInfo()
                    {
                        code = field.InstID,
	                    currPrice = field.Last.ToString(),
                        currNumber = field.Volume.ToString(),
                        open = field.Open.ToString(),
                        close = field.Close.ToString(),
                        oldClose= field.PreClose.ToString(),
                        high = field.High.ToString(),
	                    low = field.Low.ToString(),
                        limitDownPrice = field.lowLimit.ToString(),
                        limitUpPrice = field.highLimit.ToString(),
                        salePrice= field.Ask1.ToString(),
                        salePrice2= field.Ask2.ToString(), 
                        salePrice3= field.Ask3.ToString(),
                        salePrice4 = field.Ask4.ToString(),
                        salePrice5 = field.Ask5.ToString(),
                        saleNumber= field.AskLot1.ToString(),
                        saleNumber2= field.AskLot2.ToString(),
                        saleNumber3= field.AskLot3.ToString(),
                        saleNumber4 = field.AskLot4.ToString(),
                        saleNumber5 = field.AskLot5.ToString(),
                        buyPrice = field.Bid1.ToString(),
                        buyPrice2 = field.Bid2.ToString(),
                        buyPrice3 = field.Bid3.ToString(),
                        buyPrice4 = field.Bid4.ToString(),
                        buyPrice5 = field.Bid5.ToString(),
                        buyNumber= field.BidLot1.ToString(),
                        buyNumber2= field.BidLot2.ToString(),
                        buyNumber3= field.BidLot3.ToString(),
                        buyNumber4 = field.BidLot4.ToString(),
                        buyNumber5 = field.BidLot5.ToString(),
                        exchangeCode = GetExchangeCode(field.MarketName),
                        holdNum = field.OpenInt.ToString(),
                        filledNum = field.Volume.ToString(),
                        time = field.QuoteTime.ToString()
                    };
                    // A new message is built for each quote. Only clientNo, code and infoT are
                    // set, and the rest keep their default values.
                    NetInfo info = new NetInfo();
                    info.clientNo = USER_TYPE;
                    info.code = "QUOTE";
                    info.infoT = marketInfo.MyToString();
                    OnQuoteArrived(info);
                }
                catch (Exception ex)
                {
                    // A quote that fails to convert is logged and dropped. Later quotes are still
                    // handled.
                    LogException(ex);
                }
            }
            #endregion
            #region 订阅合约
            // A failed subscription is logged as an error and reported through
            // OnSubMarketResultArrived.
            if (otherInfo.InfoType == (int)MarketInfoType.Error)
            {
                Log.Log("gold_market", Log.Level.ERROR, "business error! {0}", errorInfo);
                OnSubMarketResultArrived(false, errorInfo);
            }
            // A subscription reply reports its result the same way.
            if (otherInfo.InfoType == (int)MarketInfoType.Subscribe)
            {
                // Success is the inverse of the error flag, and errorInfo is empty whenever the
                // reply reports success.
                OnSubMarketResultArrived(!hasError, errorInfo);
            }
            #endregion
        }

        private string GetExchangeCode(string instrumentType)
        {
            return this.MarketName + "_" + instrumentType;
        }

        private void LogException(Exception ex)
        {
            // Message and stack trace go into one entry, separated by a line break and a tab.
            Log.Log("gold_market", Log.Level.EXCEPTION, "error! {0}\r\n\t{1}", ex.Message, ex.StackTrace);
        }


        /// <summary>
        /// 连接（异步）
        /// </summary>
        public void Connect()
        {
            Log.Log("gold_market", "UI Connect.");
            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
            {// 开一个线程去连接，否则阻塞;
                try
                {
                    string address = this.IP + ":" + this.Port.ToString();
                    // Cleared before connecting, so that the lock below and the callback's lock
                    // decide afresh which one raises OnConnected for this attempt.
                    this.IsConnect = false;
                    marketOperator.connectMarket(address);
                    lastOperateInfoType = MarketInfoType.Connect;
                    // Raised right after connectMarket returns without an exception, unless the
                    // library's connection reply has raised it already: once a connection.
                    bool raised;
                    lock (this) { raised = this.IsConnect; this.IsConnect = true; }
                    if (!raised) OnConnected(true, string.Empty);      // 假设连接一定成功                  
                }
                catch (Exception ex)
                {
                    LogException(ex);
                    // If connectMarket throws, failure is reported with the exception message
                    // instead of success.
                    OnConnected(false, ex.Message);
                }
            });

        }

        /// <summary>
        /// 登录（异步）
        /// </summary>
        /// <param name="account">投资人账号</param>
        /// <param name="password">投资人密码</param>
        public void Login(string account = "YOUR_ACCOUNT", string password = "YOUR_PASSWORD")
        {
            Log.Log("gold_market", "UI Login.");
            // The request is sent synchronously. Success or a server-side error arrives later
            // through the handler. An exception thrown here is reported at once as a failed login.
            try
            {
                marketOperator.loginMarket(account, password, 1);
                lastOperateInfoType = MarketInfoType.Login;
            }
            catch (Exception ex)
            {
                LogException(ex);
                OnLoginResultArrived(false, ex.Message);
            }
        }

        public void SubMarket(params string[] marketIDs)
        {
            // A null or empty list falls back to a single default ID, so calling SubMarket() with
            // no arguments still subscribes one instrument.
            if ((marketIDs == null) || (marketIDs.Length == 0)) marketIDs = new string[] {"10"}; // Au99.95, 现货金
            Log.Log("gold_market", "UI SubMarket. markets:" + string.Join(",",marketIDs));
            try
            {
                // Each ID gets its own request. If one throws, the remaining IDs are skipped and
                // lastOperateInfoType is not updated. Only the log records it, because no event is
                // raised on this path.
                foreach (var id in marketIDs)
                {
                    marketOperator.askMarket(id);
                }   
                lastOperateInfoType = MarketInfoType.Subscribe;
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }
        public void Dispose()
        {
        }
    }
}
