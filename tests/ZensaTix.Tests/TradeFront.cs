using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonClassLib;
using Xunit;

namespace ZensaTix.Tests
{
    /// <summary>
    /// A front end as a host joins it: a TradeWrapper registered on a loopback host, collecting
    /// what OnMessageReturn hands over.
    /// </summary>
    public class TradeFront
    {
        private static int hostNo = 1;
        public readonly TradeWrapper Wrapper = new TradeWrapper();
        private readonly List<NetInfo> messages = new List<NetInfo>();

        /// <summary>Each host part reaches its own exchange, so every test gets a fresh book.</summary>
        public static string NewHost()
        {
            return "127.0.0." + Interlocked.Increment(ref hostNo);
        }

        public TradeFront(string host)
        {
            Wrapper.OnMessageReturn += info => { lock (messages) { messages.Add(info); Monitor.PulseAll(messages); } };
            Assert.True(Wrapper.Register(host, 46961));
        }

        public void Send(string code, NetParent body = null, string accountNo = "", string clientNo = "5")
        {
            Wrapper.SendMessage(new NetInfo { code = code, clientNo = clientNo, accountNo = accountNo, infoT = body == null ? "" : body.MyToString() });
        }

        /// <summary>Takes the first message with the code (and match) that has come or comes within 10 s.</summary>
        public NetInfo WaitFor(string code, Func<NetInfo, bool> match = null)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            lock (messages)
            {
                while (true)
                {
                    NetInfo found = messages.FirstOrDefault(m => m.code == code && (match == null || match(m)));
                    if (found != null) { messages.Remove(found); return found; }
                    if (!Monitor.Wait(messages, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero))
                        throw new TimeoutException("no " + code + "; came: " + string.Join(",", messages.Select(m => m.code)));
                }
            }
        }

        public List<string> Codes()
        {
            lock (messages) return messages.Select(m => m.code).ToList();
        }

        /// <summary>Logs in and, as a front end does, queries orders and fills, which lets their pushes through.</summary>
        public TradeFront Login(string user = "A001", string password = "111111")
        {
            Send("LOGINHK1", new LoginInfo { userId = user, userPwd = password });
            Assert.Equal("00000", WaitFor("LOGINHK1").errorCode);
            Send("OrdeStLs");
            Send("FillStLs");
            WaitFor("OrdeStLs");
            WaitFor("FillStLs");
            return this;
        }

        /// <summary>Places an order and returns its system number (the OrderRef) from SystStHK.</summary>
        public string Order(string buySale, string price, string number, string addReduce = "1", string code = "10")
        {
            Send("OrdeStHK", new OrderInfo { code = code, buySale = buySale, orderPrice = price, orderNumber = number, addReduce = addReduce });
            return WaitFor("SystStHK").systemCode;
        }

        public static List<T> Records<T>(NetInfo info) where T : NetParent, new()
        {
            return info.infoT.Split(CommonFunction.RECORD_SEPARATOR, StringSplitOptions.RemoveEmptyEntries)
                .Select(text => { T body = new T(); body.MyReadString(text); return body; }).ToList();
        }

        public static T Body<T>(NetInfo info) where T : NetParent, new()
        {
            return Records<T>(info).Single();
        }
    }
}
