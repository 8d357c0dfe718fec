// Stand-in for the exchange behind the outside gold trade and market-data library: a small
// in-process order book per host, with the accounts and instruments of ShZdKsGold.txt. Nothing
// opens a socket.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ShZdKsGoldCommon
{
    /// <summary>
    /// One library's connection: it delivers the replies on the library's own thread, in the order
    /// they arise.
    /// </summary>
    internal class Session
    {
        public Exchange Exchange;
        public Account Account;
        public int SessionID;
        private readonly BlockingCollection<OtherInfo> replies = new BlockingCollection<OtherInfo>();

        public Session(Action<OtherInfo> deliver)
        {
            new Thread(() => { foreach (var info in replies.GetConsumingEnumerable()) deliver(info); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Reaches the exchange of the address's host part; an address that isn't host:port gets no reply.
        /// </summary>
        public void Connect(string address)
        {
            Exchange = Exchange.Reach(address);
            if (Exchange != null) Post(InfoTypes.Connect, null);
        }

        public void Post(int infoType, object record, bool isLast = false)
        {
            replies.Add(new OtherInfo { InfoType = infoType, obj1 = record, isLast = isLast });
        }

        public void PostError(int infoType, object record, int errorId, string errorMsg)
        {
            replies.Add(new OtherInfo
            {
                InfoType = infoType, IsError = true, isLast = true, obj1 = record,
                obj2 = new CThostFtdcRspInfoField { ErrorID = errorId, ErrorMsg = errorMsg }
            });
        }
    }

    internal static class InfoTypes
    {
        public const int Connect = 1, Error = 2, Login = 3, LogOut = 4, QueryInstrument = 5, InsertOrder = 6,
            OrderNotify = 7, CancelOrder = 9, TradeNotify = 11, QueryFund = 12, QueryOrder = 14, QueryDeal = 15,
            QueryPosition = 16, MarketNotify = 5, Subscribe = 6;
    }

    internal class Account
    {
        public string UserId, Password, ClientID, ClientName;
        public double Capital;
    }

    internal class Instrument
    {
        public CThostFtdcInstrumentField Field;
        public double PreClose, MarginRate;
        public double Last, Open, High, Low;
        public int Volume;
    }

    internal class Order
    {
        public CThostFtdcOrderField Field;
        public Account Account;
        public bool Resting { get { return Field.Status == '3' || Field.Status == '6'; } }
        public int Remaining { get { return Field.Amount - Field.MatchQty - Field.CancelQty; } }
    }

    /// <summary>
    /// An account's holding in one instrument; index 0 is the long side, 1 the short side.
    /// </summary>
    internal class Position
    {
        public Account Account;
        public Instrument Instrument;
        public int[] Volume = new int[2], Today = new int[2], TodayOffset = new int[2];
        public double[] AvgPrice = new double[2];
    }

    internal class Exchange
    {
        private const char BUY = '0', OPEN = '0';
        private static readonly Dictionary<string, Exchange> exchanges = new Dictionary<string, Exchange>();

        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private readonly List<Instrument> instruments = new List<Instrument>();
        private readonly List<Order> orders = new List<Order>();
        private readonly List<CThostFtdcTradeField> trades = new List<CThostFtdcTradeField>();
        private readonly List<Position> positions = new List<Position>();
        private readonly List<Session> tradeSessions = new List<Session>();
        private readonly List<KeyValuePair<Session, Instrument>> subscriptions = new List<KeyValuePair<Session, Instrument>>();
        private int sessionNo, orderNo, matchNo;

        public static Exchange Reach(string address)
        {
            string[] parts = (address ?? "").Split(':');
            if (parts.Length != 2 || parts[0].Length == 0 || !int.TryParse(parts[1], out _)) return null;
            lock (exchanges)
            {
                if (!exchanges.TryGetValue(parts[0], out Exchange exchange))
                    exchanges.Add(parts[0], exchange = new Exchange());
                return exchange;
            }
        }

        private Exchange()
        {
            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ShZdKsGold.txt")))
            {
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0 || f[0].StartsWith("#")) continue;
                if (f[0] == "account")
                    accounts.Add(f[1], new Account { UserId = f[1], Password = f[2], ClientID = f[3], ClientName = f[4], Capital = Number(f[5]) });
                if (f[0] == "instrument")
                    instruments.Add(new Instrument
                    {
                        Field = new CThostFtdcInstrumentField { InstID = f[1], Name = f[2], MarketID = f[3], Unit = int.Parse(f[4]), Tick = Number(f[5]) },
                        PreClose = Number(f[6]),
                        MarginRate = Number(f[7])
                    });
            }
        }

        private static double Number(string text)
        {
            return double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        }

        #region sessions

        public void Login(Session session, string userId, string password, bool isTrade)
        {
            lock (this)
            {
                if (!accounts.TryGetValue(userId ?? "", out Account account) || account.Password != password)
                {
                    session.PostError(InfoTypes.Login, null, 1, "wrong user or password");
                    return;
                }
                session.Account = account;
                session.SessionID = ++sessionNo;
                if (isTrade && !tradeSessions.Contains(session)) tradeSessions.Add(session);
                session.Post(InfoTypes.Login, new CThostFtdcRspUserLoginField
                {
                    AccountID = account.UserId, ClientID = account.ClientID, clientName = account.ClientName,
                    FrontID = 1, SessionID = session.SessionID
                });
            }
        }

        public void Logout(Session session)
        {
            lock (this)
            {
                tradeSessions.Remove(session);
                session.Account = null;
                session.Post(InfoTypes.LogOut, null);
            }
        }

        /// <summary>
        /// Sends a record to every trade session logged in as the account.
        /// </summary>
        private void Push(Account account, int infoType, object record)
        {
            foreach (Session session in tradeSessions.Where(s => s.Account == account)) session.Post(infoType, record);
        }

        #endregion

        #region orders

        public void Order(Session session, CThostFtdcInputOrderField input)
        {
            lock (this)
            {
                Account account = session.Account;
                Instrument instrument = instruments.FirstOrDefault(i => i.Field.InstID == input.InstID);
                bool open = input.OffsetFlag == OPEN;
                string error = account == null ? "not logged in"
                    : instrument == null ? "unknown instrument " + input.InstID
                    : input.Amount <= 0 || input.Price <= 0 ? "amount and price must be positive"
                    : !open && input.Amount > FreeVolume(account, instrument, Side(input.BuyOrSell, input.OffsetFlag)) ? "close exceeds the free position"
                    : open && Margin(instrument, input.Price, input.Amount) > AvailCap(account) ? "not enough capital"
                    : null;
                if (error != null)
                {
                    session.PostError(InfoTypes.InsertOrder, new CThostFtdcRspInputOrderField { OrderRef = input.OrderRef }, 2, error);
                    return;
                }
                Order order = new Order
                {
                    Account = account,
                    Field = new CThostFtdcOrderField
                    {
                        ClientID = account.ClientID, InstID = instrument.Field.InstID, MarketID = instrument.Field.MarketID,
                        OrderRef = input.OrderRef, LocalOrderNo = (++orderNo).ToString(), BuyOrSell = input.BuyOrSell,
                        OffsetFlag = input.OffsetFlag, Price = input.Price, Amount = input.Amount, Status = '3',
                        EntrustTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    }
                };
                orders.Add(order);
                Push(account, InfoTypes.OrderNotify, order.Field);
                Match(order, instrument);
                PushQuote(instrument);
            }
        }

        /// <summary>
        /// Matches the order against the opposite resting orders, best price then time, at the
        /// resting order's price.
        /// </summary>
        private void Match(Order order, Instrument instrument)
        {
            bool buy = order.Field.BuyOrSell == BUY;
            while (order.Remaining > 0)
            {
                Order resting = orders
                    .Where(o => o != order && o.Resting && o.Field.InstID == order.Field.InstID && o.Field.BuyOrSell != order.Field.BuyOrSell
                        && (buy ? o.Field.Price <= order.Field.Price : o.Field.Price >= order.Field.Price))
                    .OrderBy(o => buy ? o.Field.Price : -o.Field.Price).FirstOrDefault();
                if (resting == null) return;
                int volume = Math.Min(order.Remaining, resting.Remaining);
                double price = resting.Field.Price;
                instrument.Last = price;
                if (instrument.Volume == 0) instrument.Open = instrument.High = instrument.Low = price;
                instrument.High = Math.Max(instrument.High, price);
                instrument.Low = Math.Min(instrument.Low, price);
                instrument.Volume += volume;
                Fill(order, instrument, volume, price);
                Fill(resting, instrument, volume, price);
                Push(order.Account, InfoTypes.OrderNotify, order.Field);
                Push(resting.Account, InfoTypes.OrderNotify, resting.Field);
            }
        }

        /// <summary>
        /// Books one side of a match: the order's state, the account's position and capital, and the
        /// trade record pushed to the account.
        /// </summary>
        private void Fill(Order order, Instrument instrument, int volume, double price)
        {
            order.Field.MatchQty += volume;
            order.Field.Status = order.Field.MatchQty == order.Field.Amount ? '5' : '6';
            int side = Side(order.Field.BuyOrSell, order.Field.OffsetFlag);
            Position position = PositionOf(order.Account, instrument);
            if (order.Field.OffsetFlag == OPEN)
            {
                position.AvgPrice[side] = (position.AvgPrice[side] * position.Volume[side] + price * volume) / (position.Volume[side] + volume);
                position.Volume[side] += volume;
                position.Today[side] += volume;
            }
            else
            {
                double gain = side == 0 ? price - position.AvgPrice[side] : position.AvgPrice[side] - price;
                order.Account.Capital += gain * volume * instrument.Field.Unit;
                position.Volume[side] -= volume;
                position.TodayOffset[side] += volume;
                if (position.Volume[side] == 0) position.AvgPrice[side] = 0;
            }
            DateTime now = DateTime.Now;
            CThostFtdcTradeField trade = new CThostFtdcTradeField
            {
                ClientID = order.Account.ClientID, InstID = order.Field.InstID, MarketID = order.Field.MarketID,
                MatchNo = (++matchNo).ToString(), MatchDate = int.Parse(now.ToString("yyyyMMdd")), MatchTime = now.ToString("HH:mm:ss"),
                Price = price, Volume = volume, BuyOrSell = order.Field.BuyOrSell, OffSetFlag = order.Field.OffsetFlag,
                OrderRef = order.Field.OrderRef, LocalOrderNo = order.Field.LocalOrderNo
            };
            trades.Add(trade);
            Push(order.Account, InfoTypes.TradeNotify, trade);
        }

        public void Cancel(Session session, CThostFtdcInputOrderActionField action)
        {
            lock (this)
            {
                var mine = orders.Where(o => o.Account == session.Account && session.Account != null);
                Order order = mine.FirstOrDefault(o => o.Field.LocalOrderNo == action.LocalOrderNo)
                    ?? mine.FirstOrDefault(o => o.Field.OrderRef == action.OrderRef);
                var reply = new CThostFtdcRspInputOrderActionField { LocalOrderNo = action.LocalOrderNo, OrderRef = action.OrderRef };
                if (order == null || !order.Resting)
                {
                    session.PostError(InfoTypes.CancelOrder, reply, 3, "unknown or finished order");
                    return;
                }
                order.Field.Status = order.Field.MatchQty == 0 ? '4' : '7';
                order.Field.CancelQty = order.Remaining;
                order.Field.CancelTime = DateTime.Now.ToString("HH:mm:ss");
                Push(order.Account, InfoTypes.OrderNotify, order.Field);
                session.Post(InfoTypes.CancelOrder, reply);
                PushQuote(instruments.First(i => i.Field.InstID == order.Field.InstID));
            }
        }

        /// <summary>
        /// The position side an order works on: a buy opens long or closes short, a sell opens
        /// short or closes long.
        /// </summary>
        private static int Side(char buyOrSell, char offsetFlag)
        {
            return (buyOrSell == BUY) == (offsetFlag == OPEN) ? 0 : 1;
        }

        private Position PositionOf(Account account, Instrument instrument)
        {
            Position position = positions.FirstOrDefault(p => p.Account == account && p.Instrument == instrument);
            if (position == null) positions.Add(position = new Position { Account = account, Instrument = instrument });
            return position;
        }

        private IEnumerable<Order> RestingOrders(Account account, Instrument instrument, bool open)
        {
            return orders.Where(o => o.Account == account && o.Resting && (instrument == null || o.Field.InstID == instrument.Field.InstID)
                && (o.Field.OffsetFlag == OPEN) == open);
        }

        /// <summary>
        /// Volume held by the account's resting closes on one side.
        /// </summary>
        private int FrozenVolume(Account account, Instrument instrument, int side)
        {
            return RestingOrders(account, instrument, false).Where(o => Side(o.Field.BuyOrSell, o.Field.OffsetFlag) == side).Sum(o => o.Remaining);
        }

        private int FreeVolume(Account account, Instrument instrument, int side)
        {
            return PositionOf(account, instrument).Volume[side] - FrozenVolume(account, instrument, side);
        }

        private static double Margin(Instrument instrument, double price, int amount)
        {
            return price * amount * instrument.Field.Unit * instrument.MarginRate;
        }

        private double PositionMargin(Account account)
        {
            return positions.Where(p => p.Account == account)
                .Sum(p => Margin(p.Instrument, p.AvgPrice[0], p.Volume[0]) + Margin(p.Instrument, p.AvgPrice[1], p.Volume[1]));
        }

        private double FrozenMargin(Account account)
        {
            return RestingOrders(account, null, true)
                .Sum(o => Margin(instruments.First(i => i.Field.InstID == o.Field.InstID), o.Field.Price, o.Remaining));
        }

        private double AvailCap(Account account)
        {
            return account.Capital - PositionMargin(account) - FrozenMargin(account);
        }

        #endregion

        #region queries

        /// <summary>
        /// Answers a query one record a reply, isLast on the last; with nothing to report, one error
        /// reply.
        /// </summary>
        private void Answer(Session session, int infoType, Func<Account, IEnumerable<object>> query)
        {
            lock (this)
            {
                List<object> records = session.Account == null ? new List<object>() : query(session.Account).ToList();
                if (records.Count == 0)
                    session.PostError(infoType, null, 4, session.Account == null ? "not logged in" : "no record");
                for (int i = 0; i < records.Count; i++) session.Post(infoType, records[i], i == records.Count - 1);
            }
        }

        public void QueryInstruments(Session session)
        {
            Answer(session, InfoTypes.QueryInstrument, account => instruments.Select(i => (object)i.Field));
        }

        public void QueryPositions(Session session, string instId)
        {
            Answer(session, InfoTypes.QueryPosition, account => positions
                .Where(p => p.Account == account && (p.Volume[0] > 0 || p.Volume[1] > 0) && (string.IsNullOrEmpty(instId) || p.Instrument.Field.InstID == instId))
                .Select(p => (object)new CThostFtdcInvestorPositionField
                {
                    ClientID = account.ClientID, InstID = p.Instrument.Field.InstID, MarketID = p.Instrument.Field.MarketID,
                    LongPosiVol = p.Volume[0], LongPosiFrozen = FrozenVolume(account, p.Instrument, 0),
                    LongPosi = FreeVolume(account, p.Instrument, 0), LongPosiAvgPrice = p.AvgPrice[0], LongOpenAvgPrice = p.AvgPrice[0],
                    TodayLong = p.Today[0], TodayOffsetLong = p.TodayOffset[0],
                    ShortPosiVol = p.Volume[1], ShortPosiFrozen = FrozenVolume(account, p.Instrument, 1),
                    ShortPosi = FreeVolume(account, p.Instrument, 1), ShortPosiAvgPrice = p.AvgPrice[1], ShortOpenAvgPrice = p.AvgPrice[1],
                    TodayShort = p.Today[1], TodayOffsetShort = p.TodayOffset[1]
                    // LastLong and LastShort stay 0: nothing is carried over from an earlier day.
                }));
        }

        public void QueryAccount(Session session)
        {
            Answer(session, InfoTypes.QueryFund, account => new object[]
            {
                new CThostFtdcTradingAccountField
                {
                    ClientID = account.ClientID, AvailCap = AvailCap(account),
                    PosiMargin = PositionMargin(account), TotalFrozen = FrozenMargin(account)
                }
            });
        }

        public void QueryOrders(Session session)
        {
            Answer(session, InfoTypes.QueryOrder, account => orders.Where(o => o.Account == account).Select(o => (object)o.Field));
        }

        public void QueryTrades(Session session)
        {
            Answer(session, InfoTypes.QueryDeal, account => trades.Where(t => t.ClientID == account.ClientID).Select(t => (object)t));
        }

        #endregion

        #region market data

        public void Subscribe(Session session, string instId)
        {
            lock (this)
            {
                Instrument instrument = instruments.FirstOrDefault(i => i.Field.InstID == instId);
                if (session.Account == null || instrument == null)
                {
                    session.PostError(InfoTypes.Error, null, 5, session.Account == null ? "not logged in" : "unknown instrument " + instId);
                    return;
                }
                var subscription = new KeyValuePair<Session, Instrument>(session, instrument);
                if (!subscriptions.Contains(subscription)) subscriptions.Add(subscription);
                session.Post(InfoTypes.Subscribe, null);
                session.Post(InfoTypes.MarketNotify, Depth(instrument));
            }
        }

        private void PushQuote(Instrument instrument)
        {
            foreach (var subscription in subscriptions.Where(s => s.Value == instrument))
                subscription.Key.Post(InfoTypes.MarketNotify, Depth(instrument));
        }

        /// <summary>
        /// The instrument's quote: the day's trades, and the resting orders summed by price level,
        /// five levels a side.
        /// </summary>
        private CThostFtdcDepthMarketDataField Depth(Instrument instrument)
        {
            var book = orders.Where(o => o.Resting && o.Field.InstID == instrument.Field.InstID);
            var asks = Levels(book.Where(o => o.Field.BuyOrSell != BUY).OrderBy(o => o.Field.Price));
            var bids = Levels(book.Where(o => o.Field.BuyOrSell == BUY).OrderByDescending(o => o.Field.Price));
            return new CThostFtdcDepthMarketDataField
            {
                InstID = instrument.Field.InstID, MarketName = instrument.Field.MarketID,
                Last = instrument.Last, Open = instrument.Open, High = instrument.High, Low = instrument.Low,
                Volume = instrument.Volume, PreClose = instrument.PreClose,
                OpenInt = positions.Where(p => p.Instrument == instrument).Sum(p => p.Volume[0]),
                QuoteTime = DateTime.Now.ToString("HH:mm:ss"),
                Ask1 = asks[0].Key, Ask2 = asks[1].Key, Ask3 = asks[2].Key, Ask4 = asks[3].Key, Ask5 = asks[4].Key,
                AskLot1 = asks[0].Value, AskLot2 = asks[1].Value, AskLot3 = asks[2].Value, AskLot4 = asks[3].Value, AskLot5 = asks[4].Value,
                Bid1 = bids[0].Key, Bid2 = bids[1].Key, Bid3 = bids[2].Key, Bid4 = bids[3].Key, Bid5 = bids[4].Key,
                BidLot1 = bids[0].Value, BidLot2 = bids[1].Value, BidLot3 = bids[2].Value, BidLot4 = bids[3].Value, BidLot5 = bids[4].Value
            };
        }

        private static KeyValuePair<double, int>[] Levels(IEnumerable<Order> sorted)
        {
            var levels = sorted.GroupBy(o => o.Field.Price).Select(g => new KeyValuePair<double, int>(g.Key, g.Sum(o => o.Remaining))).Take(5).ToList();
            while (levels.Count < 5) levels.Add(new KeyValuePair<double, int>(0, 0));
            return levels.ToArray();
        }

        #endregion
    }
}
